/*
 * Static client for a graph-style HTTP API. It queues requests, gates each one on a named
 * permission set, and builds player records for the logged-in user, their friends and other IDs.
 * Login, PostPicture, InviteFriends and GetPlayerData only enqueue Request objects or
 * authorization entries; nothing advances until ManualUpdate runs. ManualUpdate works the
 * authorization queue from its head, starts or finishes requests, and fires the default
 * permissions, me and friends fetches once authorization allows. Handlers parse responses through
 * GetJSONData, fill the static me, friends and players tables, and bump passport when that data
 * changes. Init must be called first, because ManualUpdate, Login, InviteFriends and PostPicture
 * do nothing until its callback sets initialized.
 */
using dri;
using System;
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;


using Uri = System.Uri;
using UriBuilder = System.UriBuilder;

namespace dr
{
    public static class Facebook
    {
        /// <summary>
        /// One queued authorization group. Every action waiting on the same Permissions value is
        /// gathered here so one login attempt serves them all. The requested flag marks that the
        /// login was already started, so a second failing check reports an error instead of asking
        /// again.
        /// </summary>
        private class AuthorizationData
        {
            internal Permissions permissions;
            internal bool requested;
            internal List<Action<string>> actions = new List<Action<string>>(4);
        }

        /// <summary>
        /// Handle returned by Login and PostPicture. It is read-only outside this class and is
        /// updated later from request or authorization callbacks, so callers poll status. It starts
        /// as Error with an empty message, which is what a caller sees when the call is rejected
        /// before any work is queued.
        /// </summary>
        public class ActionStatus
        {
            public enum Status
            {
                Processing,
                Done,
                Cancelled,
                Error,
            }

            protected Status m_status = Status.Error;
            protected string m_error = string.Empty;

            public ActionStatus() { }
            public Status status { get { return m_status; } }
            public string errorMessage { get { return m_error; } }
        }

        /// <summary>
        /// Writable subclass kept private so only this class can change a status it has handed out.
        /// </summary>
        private class ActionStatusInternal : ActionStatus
        {
            public ActionStatusInternal() { }

            internal void SetStatus(Status s) { m_status = s; }
            internal void SetError(string error) { m_error = error; }
        }

        public class Player
        {
            public class Level
            {
                private string m_id;
                private int m_score;

                internal Level(string id, int score)
                {
                    m_id = id;
                    m_score = score;
                }

                public int score { get { return m_score; } }
                public string id { get { return m_id; } }
                internal void SetScore(int score) { m_score = score; }
            }

            private Texture m_picture;
            /// <summary>
            /// Set once a picture fetch has been issued, by the ID-only constructor or by
            /// RequestPicture, so at most one fetch runs per player.
            /// </summary>
            private bool m_pictureRequested;
            /// <summary>
            /// True when the picture attempt has finished, whether it produced a texture or failed;
            /// it does not mean picture is non-null.
            /// </summary>
            private bool m_gotPicture;
            private bool m_gotName;
            private string m_id = string.Empty;
            /// <summary>
            /// Placeholder name used until a name is supplied or parsed from a response.
            /// </summary>
            private PlayerName m_playerName = new PlayerName("Player", string.Empty);
            /// <summary>
            /// Enqueues a graph request; the result handler is invoked later from ManualUpdate, not
            /// during this call.
            /// </summary>
            private DoRequestDelegate m_requestDelegate;

            /// <summary>
            /// Builds a player whose name is already known (the user or a friend) without issuing
            /// any request; the picture is fetched only if RequestPicture is called. postDelegate
            /// is accepted but not stored.
            /// </summary>
            internal Player(string id, string firstName, string lastName, DoRequestDelegate requestDelegate, DoPostDelegate postDelegate)
            {
                CheckCreateCorutine();
                m_id = id;
                m_requestDelegate = requestDelegate;
                m_playerName = new PlayerName(firstName, lastName);
            }
            /// <summary>
            /// Builds a player known only by ID and immediately enqueues one request for first
            /// name, last name and a 64x64 picture URL, so name and picture arrive together through
            /// NamePictureHandler.
            /// </summary>
            internal Player(string id, DoRequestDelegate requestDelegate)
            {
                CheckCreateCorutine();
                m_id = id;
                m_requestDelegate = requestDelegate;
                m_requestDelegate(m_id + "?fields=first_name,last_name,picture.width(64).height(64).redirect(false)", Permissions.Opponent, new Request.ResultDelegate(NamePictureHandler));
                m_pictureRequested = true;
            }

            /// <summary>
            /// Shared host for every player's texture coroutines, since Player is not a
            /// MonoBehaviour and cannot start coroutines itself.
            /// </summary>
            private static MonoBehaviour m_coroutine = null;

            private class CoroutineHost : MonoBehaviour { }

            public string id { get { return m_id; } }

            public PlayerName name { get { return m_playerName; } }
            public Texture picture { get { return m_picture; } }
            public bool gotPicture { get { return m_gotPicture; } }
            public bool gotName { get { return m_gotName; } }

            /// <summary>
            /// Enqueues a picture-only request unless a picture request was already issued for this
            /// player.
            /// </summary>
            public void RequestPicture()
            {
                if (m_pictureRequested) return;
                m_pictureRequested = true;
                m_requestDelegate(m_id + "/picture?width=64&height=64&redirect=false", Permissions.Opponent, new Request.ResultDelegate(PictureHandler));
            }

            /// <summary>
            /// The while(true) block is a breakable sequence. Any break means no picture URL could
            /// be read, so the attempt is marked finished with no texture; the return path leaves
            /// completion to GetTexture. The name is replaced only when both first_name and
            /// last_name are present, and the URL is read from the nested picture, data, url path.
            /// </summary>
            void NamePictureHandler(string json, bool error)
            {
                while (true)
                {
                    if (error) break;

                    JsonData request = Facebook.GetJSONData(json);
                    if (!request || !request.isObject) break;

                    string firstName, lastName;
                    if (request.GetString("first_name", out firstName) && request.GetString("last_name", out lastName))
                    {
                        m_playerName = new PlayerName(firstName, lastName);
                    }

                    JsonData picture;
                    if (!request.GetObject("picture", out picture)) break;
                    JsonData data;
                    if (!picture.GetObject("data", out data)) break;
                    string path;
                    if (!data.GetString("url", out path)) break;
                    m_coroutine.StartCoroutine(GetTexture(path));

                    return;
                }

                m_gotPicture = true;
            }

            /// <summary>
            /// Same breakable pattern as NamePictureHandler. GetJSONData already unwraps a
            /// top-level data member when present, so url is read directly from the returned
            /// object.
            /// </summary>
            void PictureHandler(string json, bool error)
            {
                while (true)
                {
                    if (error) break;
                    JsonData request = Facebook.GetJSONData(json);
                    if (request == null) break;
                    string path;
                    if (!request.GetString("url", out path)) break;
                    m_coroutine.StartCoroutine(GetTexture(path));
                    return;
                }
                m_gotPicture = true;
            }

            void LevelPostScoreHandler(string data, bool error) { }

            /// <summary>
            /// Downloads the image on the shared coroutine host. An error is logged but still marks
            /// the attempt finished, so waiters such as allDataReceived stop waiting.
            /// </summary>
            IEnumerator GetTexture(string url)
            {
                WWW www = new WWW(url);
                yield return www;
                if (www.error != null)
                {
                    Error("unable to get picture. error=" + www.error);
                    m_gotPicture = true;
                    yield break;
                }
                m_picture = www.textureNonReadable;
                m_gotPicture = true;
            }

            /// <summary>
            /// Creates the host lazily and keeps its object across scene loads so running texture
            /// coroutines survive a scene change. The truthiness check on the component also
            /// recreates the host if its object has been destroyed.
            /// </summary>
            static void CheckCreateCorutine()
            {
                if (m_coroutine) return;
                GameObject go = new GameObject("@facebook");
                GameObject.DontDestroyOnLoad(go);
                m_coroutine = go.AddComponent<CoroutineHost>();
            }

            /// <summary>
            /// Lets a Player be tested as a bool; it checks the reference only, so a player whose
            /// data has not arrived still tests true.
            /// </summary>
            public static implicit operator bool(Player p)
            {
                return (object)p != null;
            }
        }

        /// <summary>
        /// Named permission sets used to gate requests. GetStringPermissionsArray maps each to the
        /// permission strings it needs, and None also makes a request go out without an access
        /// token.
        /// </summary>
        internal enum Permissions
        {
            None,

            Me,
            Friends,
            InviteFriends,
            PostPicture,
            Share,
            Opponent,
        }

        internal class Request
        {
            /// <summary>
            /// Shared callback shape: on success data is the response body and error is false; on
            /// failure data carries the error text and error is true.
            /// </summary>
            internal delegate void ResultDelegate(string data, bool error);

            /// <summary>
            /// Base of every request URL, taken from an environment variable when it is set and
            /// from a fixed local fallback otherwise; it is read once.
            /// </summary>
            private static readonly string FB_URL = (Environment.GetEnvironmentVariable("DEATHRUN_SERVER") ?? "http://127.0.0.1:5080") + "/graph/v2.2/";

            private string m_url;
            private Permissions m_permissions;
            private ResultDelegate m_delegate;
            private WWWForm m_form;
            private WWW m_www;
            /// <summary>
            /// Set once the request has been handed to the permission gate, so ManualUpdate does
            /// not gate it again on later frames.
            /// </summary>
            private bool m_onProcessing;

            internal Request(string urlData, Permissions permissions, ResultDelegate rd)
            {
                m_url = FB_URL + urlData;
                m_permissions = permissions;
                m_delegate = rd;
            }
            internal Request(string url, WWWForm form, Permissions permissions, ResultDelegate rd)
            {
                m_url = FB_URL + url;
                m_permissions = permissions;
                m_form = form;
                m_delegate = rd;
            }

            internal Permissions permissions { get { return m_permissions; } }
            internal bool onProcessing { get { return m_onProcessing; } }
            /// <summary>
            /// False until DoRequest has created the transfer; a request rejected by the gate never
            /// gets one.
            /// </summary>
            internal bool done { get { return m_www != null && m_www.isDone; } }

            internal void SetOnProcessing() { m_onProcessing = true; }

            /// <summary>
            /// Appends the access token with the right separator. 'me/permissions' gets
            /// '?access_token=T', while 'me/friends?limit=500' gets '&amp;access_token=T'. Requests
            /// with Permissions.None go out without a token, and a form turns the transfer into a
            /// POST.
            /// </summary>
            internal void DoRequest()
            {
                string url = m_url;
                if (m_permissions != Permissions.None)
                {
                    url += m_url.Contains("?") ? '&' : '?';
                    url += "access_token=" + accessToken;
                }
                if (m_form == null)
                {
                    m_www = new WWW(url);
                }
                else
                {
                    m_www = new WWW(url, m_form);
                }
            }

            internal void OnError(string error)
            {
                if (m_delegate != null) m_delegate(error, true);
            }

            /// <summary>
            /// ManualUpdate calls this only when done is true and removes the request straight
            /// after, so each result is delivered once.
            /// </summary>
            internal void Fire()
            {
                if (!m_www.isDone) return;
                if (m_www.error == null)
                {
                    if (m_delegate != null) m_delegate(m_www.text, false);
                    return;
                }

                App.Error("www error:" + m_www.error);
                if (m_delegate != null) m_delegate(m_www.error, true);
            }
        }

        /// <summary>
        /// Signatures matching DoRequest and DoPost, passed into Player so it can enqueue its own
        /// requests.
        /// </summary>
        internal delegate void DoRequestDelegate(string url, Permissions permissions, Request.ResultDelegate del);
        internal delegate void DoPostDelegate(string url, WWWForm form, Permissions permissions, Request.ResultDelegate del);

        /// <summary>
        /// Logged-in user, set by the first complete MeHandler response.
        /// </summary>
        private static Player m_me = null;
        private static Dictionary<string, Player> m_friends = new Dictionary<string, Player>();
        /// <summary>
        /// Players requested through GetPlayerData who are neither the user nor a friend, cached so
        /// each ID is fetched once.
        /// </summary>
        private static Dictionary<string, Player> m_players = new Dictionary<string, Player>();

        private static bool m_hasFriendList = false;
        /// <summary>
        /// Set when a permissions response, successful or not, has been handled; gates the friends
        /// fetch.
        /// </summary>
        private static bool m_hasPermissions = false;

        /// <summary>
        /// Pending and in-flight requests, processed in list order by ManualUpdate.
        /// </summary>
        private static List<Request> m_requests = new List<Request>(64);
        /// <summary>
        /// FIFO of authorization groups with at most one group per Permissions value; only the head
        /// entry is worked on each frame.
        /// </summary>
        private static List<AuthorizationData> m_authorizations = new List<AuthorizationData>(4);

        /// <summary>
        /// True while a login started by DoAuthorizeWithPermissions awaits its callback; blocks any
        /// other login.
        /// </summary>
        private static bool m_onAuthorization = false;
        /// <summary>
        /// Permissions of the login in progress, recorded as granted and cleared in the login
        /// callback.
        /// </summary>
        private static Permissions m_authPermissions = Permissions.None;

        /// <summary>
        /// Guard so the permissions and me requests are enqueued once, whether from Init's callback
        /// or from ManualUpdate.
        /// </summary>
        private static bool m_defaultRequestDone = false;
        /// <summary>
        /// Guard for the friends request, which waits until permissions are known.
        /// </summary>
        private static bool m_defaultRequestDone2 = false;

        /// <summary>
        /// Change counter for callers: incremented when the user record is created and when the
        /// friend list first arrives or grows.
        /// </summary>
        private static int m_passport = 0;

        /// <summary>
        /// Permission strings known to be granted, from the permissions response plus those added
        /// after a successful login.
        /// </summary>
        private static List<string> m_permissions = new List<string>();

        private static bool m_initialized = false;
        /// <summary>
        /// m_initCalled blocks repeat Init calls before the callback arrives; m_initialized is set
        /// only inside that callback.
        /// </summary>
        private static bool m_initCalled = false;
        public static bool initialized { get { return m_initialized; } }

        public static bool connected { get { return isAuthorized(); } }
        public static bool connecting { get { return isAuthorizing(); } }
        public static int passport { get { return m_passport; } }
        public static bool hasFriendList { get { return m_hasFriendList; } }
        public static bool hasPlayer { get { return !(m_me == null); } }

        /// <summary>
        /// True once the user record exists, the friend list has arrived and the user's picture
        /// attempt has finished, possibly without a texture.
        /// </summary>
        public static bool allDataReceived
        {
            get { return connected && m_hasFriendList && hasPlayer && player.gotPicture; }
        }

        public static Player player { get { return m_me; } }
        public static string meID { get { return connected ? FB.UserId : null; } }
        public static string accessToken { get { return m_initialized ? FB.AccessToken : string.Empty; } }
        /// <summary>
        /// Returns a fresh array so callers cannot change the internal table; the Player objects
        /// themselves are shared.
        /// </summary>
        public static Player[] friendsArray
        {
            get
            {
                Player[] players = new Player[m_friends.Count];
                m_friends.Values.CopyTo(players, 0);
                return players;
            }
        }
        /// <summary>
        /// A copy of the table; adding or removing entries does not affect the internal friends
        /// list.
        /// </summary>
        public static Dictionary<string, Player> friends { get { return new Dictionary<string, Player>(m_friends); } }
        public static string[] friendIDs
        {
            get
            {
                string[] players = new string[m_friends.Keys.Count];
                m_friends.Keys.CopyTo(players, 0);
                return players;
            }
        }

        /// <summary>
        /// Calls FB.Init once. When its callback runs, initialized is set and, if already logged
        /// in, the permissions and me requests are enqueued without waiting for ManualUpdate.
        /// </summary>
        public static void Init()
        {
            if (m_initialized || m_initCalled) return;

            m_initCalled = true;
            FB.Init(delegate
                    {
                        m_initialized = true;
                        if (isLoggedIn) DoDefaultRequests();
                    });
        }

        /// <summary>
        /// The status stays Error if not initialized and is Done at once if already logged in.
        /// Otherwise a login gated on Friends is queued; HasPermissions fails while not logged in,
        /// so the callback cannot run during this call and the Processing set afterwards is not
        /// overwritten. When the callback later runs with no error, the result is Done if logged in
        /// and Cancelled if not.
        /// </summary>
        public static ActionStatus Login()
        {
            ActionStatusInternal status = new ActionStatusInternal();
            if (!m_initialized) return status;

            if (isAuthorized())
            {
                status.SetStatus(ActionStatus.Status.Done);
                return status;
            }

            DoActionWithPermissions(delegate(string error)
                                    {
                                        if (string.IsNullOrEmpty(error))
                                        {
                                            status.SetStatus(isLoggedIn ? ActionStatus.Status.Done : ActionStatus.Status.Cancelled);
                                        }
                                        else
                                        {
                                            status.SetStatus(ActionStatus.Status.Error);
                                            status.SetError(error);
                                        }
                                    },
                                    Permissions.Friends);

            status.SetStatus(ActionStatus.Status.Processing);
            return status;
        }

        /// <summary>
        /// Sends an app request once the InviteFriends set is granted. That set maps to no
        /// permission strings, so it needs only a logged-in session; an error from the gate is only
        /// logged.
        /// </summary>
        public static void InviteFriends()
        {
            if (!m_initialized) return;
            DoActionWithPermissions(delegate(string error)
                                    {
                                        if (error != null)
                                        {
                                            Error("picture post error: " + error);
                                            return;
                                        }
                                        FB.AppRequest("Stop zombie apocalypse!", null, null, null, null, string.Empty, "Invite to Dead Route", null);
                                    },
                                    Permissions.InviteFriends);
        }

        /// <summary>
        /// Uploads the texture as PNG in a POST to me/photos with a public privacy field, gated on
        /// publish_actions. The texture is destroyed in the callback on success and on failure, so
        /// the caller must not use it afterwards; on an early return it is left alone. Any failure
        /// sets the fixed message 'error'.
        /// </summary>
        public static ActionStatus PostPicture(Texture2D picture, string text)
        {
            ActionStatusInternal status = new ActionStatusInternal();
            if (!m_initialized) return status;
            if (picture == null || text == null) return status;

            WWWForm form = new WWWForm();
            form.AddField("privacy", @"{""value"":""EVERYONE""}");
            form.AddBinaryData("picture", picture.EncodeToPNG());

            status.SetStatus(ActionStatus.Status.Processing);

            DoPost("me/photos?", form, Permissions.PostPicture, delegate(string data, bool error)
                    {
                        GameObject.Destroy(picture);
                        if (!error)
                        {
                            status.SetStatus(ActionStatus.Status.Done);
                        }
                        else
                        {
                            Error("picture post error: " + (data != null ? data : string.Empty));
                            status.SetStatus(ActionStatus.Status.Error);
                            status.SetError("error");
                        }
                    });

            return status;
        }

        /// <summary>
        /// Checks the cache, then the user, then friends, in that order; returns null when not
        /// connected. An unknown ID creates a player whose fields request is enqueued at once; it
        /// is cached, so repeated calls with that ID return the same object.
        /// </summary>
        public static Player GetPlayerData(string playerID)
        {
            if (!connected) return null;

            Player other;
            if (m_players.TryGetValue(playerID, out other)) return other;

            if (m_me && m_me.id == playerID) return m_me;

            if (m_friends.TryGetValue(playerID, out other)) return other;

            other = new Player(playerID, DoRequest);
            m_players.Add(playerID, other);

            return other;
        }

        /// <summary>
        /// Per-frame pump that advances all queued work; request results and deferred permission
        /// callbacks are delivered only from here.
        /// </summary>
        public static void ManualUpdate()
        {
            if (!m_initialized) return;

            // No new login is started while one is awaiting its callback.
            if (!m_onAuthorization)
            {
                if (m_authPermissions != Permissions.None)
                {
                    DoAuthorizeWithPermissions(m_authPermissions);
                }
                else
                {
                    // Only the head group is worked on. If its permissions are missing and no
                    // login was tried, a login starts and the loop stops for this frame. On a
                    // later frame, if they are still missing, each action gets 'authorization
                    // error' and the group is dropped; a group whose permissions are held gets
                    // null, and the loop moves on.
                    while (m_authorizations.Count > 0)
                    {
                        AuthorizationData data = m_authorizations[0];
                        if (!HasPermissions(data.permissions))
                        {
                            if (!data.requested)
                            {
                                DoAuthorizeWithPermissions(data.permissions);
                                data.requested = true;
                                break;
                            }
                            foreach (Action<string> action in data.actions)
                            {
                                if (action != null)
                                    action("authorization error");
                            }
                            m_authorizations.RemoveAt(0);
                            continue;
                        }

                        foreach (Action<string> action in data.actions)
                        {
                            if (action != null)
                                action(null);
                        }

                        m_authorizations.RemoveAt(0);
                    }
                }
            }

            // A new request first passes through the permission gate, whose callback either starts
            // the transfer or reports the gate error; SetOnProcessing keeps it from being gated
            // twice. A finished transfer is fired and removed, and i-- keeps the next entry from
            // being skipped.
            for (int i = 0; i < m_requests.Count; i++)
            {
                Request rd = m_requests[i];
                if (!rd.onProcessing)
                {
                    DoActionWithPermissions(delegate(string error)
                                            {
                                                if (rd == null) return;
                                                if (error == null)
                                                    rd.DoRequest();
                                                else
                                                    rd.OnError(error);
                                            },
                                            rd.permissions);
                    rd.SetOnProcessing();
                }
                else if (rd.done)
                {
                    rd.Fire();
                    m_requests.RemoveAt(i); i--;
                }
            }

            // The permissions and me requests go out on the first frame the session is authorized.
            if (!m_defaultRequestDone)
            {
                if (isAuthorized())
                {
                    m_defaultRequestDone = true;
                    DoDefaultRequests();
                }
            }

            // The friends request waits for the permissions response, so the Friends gate sees the
            // granted list rather than an empty one and does not start a needless login.
            if (!m_defaultRequestDone2)
            {
                if (m_hasPermissions && isAuthorized())
                {
                    m_defaultRequestDone2 = true;
                    DoDefaultRequests2();
                }
            }
        }

        static void DoRequestPlayerID()
        {
            DoRequest("me?fields=id,first_name,last_name", Permissions.Me, MeHandler);
        }
        static void DoRequestPlayers()
        {
            DoRequest("me/friends?limit=500", Permissions.Friends, FriendsHandler);
        }
        static void DoRequestPermissions()
        {
            DoRequest("me/permissions", Permissions.Me, PermissionsHandler);
        }


        static void DoDefaultRequests()
        {
            // Sets its own guard because Init's callback calls it directly, bypassing
            // ManualUpdate.
            m_defaultRequestDone = true;
            DoRequestPermissions();
            DoRequestPlayerID();
        }

        static void DoDefaultRequests2()
        {
            m_defaultRequestDone2 = true;
            DoRequestPlayers();
        }

        /// <summary>
        /// Only enqueues; gating and sending happen in ManualUpdate.
        /// </summary>
        static void DoRequest(string url, Permissions permissions, Request.ResultDelegate del)
        {
            Request request = new Request(url, permissions, del);
            m_requests.Add(request);
        }
        static void DoPost(string url, WWWForm form, Permissions permissions, Request.ResultDelegate del)
        {
            Request request = new Request(url, form, permissions, del);
            m_requests.Add(request);
        }

        /// <summary>
        /// Creates the user record from the first complete response; later responses are ignored
        /// once the user exists. A response missing id, first_name or last_name leaves the user
        /// unset. On success it asks for the user's picture and bumps passport.
        /// </summary>
        static void MeHandler(string data, bool error)
        {
            if (error)
            {
                Error("me: " + (data != null ? data : string.Empty));
                return;
            }

            if (m_me != null) return;

            JsonData fullData = GetJSONData(data);
            if (!fullData || !fullData.isObject) return;

            string playerID;
            string firstName, lastName;
            if (!fullData.GetString("id", out playerID) || !fullData.GetString("first_name", out firstName) || !fullData.GetString("last_name", out lastName)) return;

            m_me = new Player(playerID, firstName, lastName, DoRequest, DoPost);
            m_me.RequestPicture();
            m_passport++;
        }

        /// <summary>
        /// Adds each friend object that has both id and name and is not already known. The name is
        /// split at the first space: 'Ann Marie Lee' gives 'Ann' and 'Marie Lee', and 'Cher' gives
        /// 'Cher' and an empty last name. A name starting with a space stays whole as the first
        /// name. Passport is bumped when the count grows or on the first list, even an empty one.
        /// </summary>
        static void FriendsHandler(string data, bool error)
        {
            if (error)
            {
                Error("friends: " + (data != null ? data : string.Empty));
                return;
            }

            JsonData arrayData = GetJSONData(data);
            if (!arrayData || !arrayData.isArray) return;

            int passportVersion = m_friends.Count;

            foreach (JsonValue jsonValue in arrayData.GetArrayEmumerator())
            {
                if (!jsonValue.isObject) continue;
                JsonData objectData = jsonValue.GetData();
                string friendId, friendName;
                if (!objectData.GetString("id", out friendId) || !objectData.GetString("name", out friendName)) continue;
                if (m_friends.ContainsKey(friendId)) continue;
                string friendFirstName;
                string friendLastName = string.Empty;
                int nameSplit = friendName.IndexOf(" ");
                if (nameSplit <= 0)
                {
                    friendFirstName = friendName;
                }
                else
                {
                    friendFirstName = friendName.Substring(0, nameSplit);
                    if (nameSplit + 1 < friendName.Length) friendLastName = friendName.Substring(nameSplit + 1);
                }
                m_friends.Add(friendId, new Player(friendId, friendFirstName, friendLastName, DoRequest, DoPost));
            }

            if (passportVersion != m_friends.Count || !m_hasFriendList) m_passport++;
            m_hasFriendList = true;
        }

        /// <summary>
        /// Resets the granted list and marks permissions handled before checking for errors, so
        /// even a failed response lets the friends request proceed with nothing counted as granted.
        /// Only entries whose status is 'granted' are kept, and iteration stops at the first entry
        /// that is not an object.
        /// </summary>
        static void PermissionsHandler(string data, bool error)
        {
            m_permissions.Clear();
            m_hasPermissions = true;

            if (error)
            {
                Error("permissions: " + (data != null ? data : string.Empty));
                return;
            }
            JsonData arrayData = GetJSONData(data);
            if (arrayData == null || !arrayData.isArray)
            {
                return;
            }
            foreach (JsonValue jsonValue in arrayData.GetArrayEmumerator())
            {
                if (!jsonValue.isObject) return;
                JsonData objectData = jsonValue.GetData();
                string permission, status;
                if (!objectData.GetString("permission", out permission) ||
                    !objectData.GetString("status", out status) ||
                    status != "granted")
                {
                    continue;
                }
                m_permissions.Add(permission);
            }
        }

        /// <summary>
        /// Runs the action at once with null when the permissions are already held. Otherwise it
        /// attaches the action to the queued group for the same Permissions value, or starts a new
        /// group; ManualUpdate later calls it with null or an error text. A null action is ignored.
        /// </summary>
        static void DoActionWithPermissions(Action<string> action, Permissions permissions)
        {
            if (action == null) return;

            if (HasPermissions(permissions))
            {
                action(null);
                return;
            }

            foreach (AuthorizationData data in m_authorizations)
            {
                if (data.permissions != permissions) continue;
                data.actions.Add(action);
                return;
            }

            AuthorizationData newData = new AuthorizationData();
            newData.permissions = permissions;
            newData.actions.Add(action);

            m_authorizations.Add(newData);
        }

        /// <summary>
        /// Requests the wanted strings together with every string already granted, joined with
        /// commas: PostPicture with user_friends granted gives 'publish_actions,user_friends'. When
        /// that list is empty and a session exists, no login starts, and the waiting group passes
        /// its next check because sets with no strings need only a session. On a successful
        /// callback the requested strings are recorded as granted without a new permissions fetch.
        /// </summary>
        static void DoAuthorizeWithPermissions(Permissions permissions)
        {
            if (m_onAuthorization)
            {
                Error("on authorization");
                return;
            }

            m_authPermissions = Permissions.None;

            List<string> newPermissions = new List<string>(GetStringPermissionsArray(permissions));
            foreach (string p in m_permissions)
            {
                if (!newPermissions.Contains(p)) newPermissions.Add(p);
            }

            string requerstPermissions = GetStringPermissions(newPermissions.ToArray());

            if (string.IsNullOrEmpty(requerstPermissions) && isAuthorized()) return;

            m_onAuthorization = true;
            m_authPermissions = permissions;

            FB.Login(requerstPermissions, delegate(FBResult result)
                                          {
                                              m_onAuthorization = false;
                                              if (string.IsNullOrEmpty(result.Error))
                                              {
                                                  AddPermissions(m_authPermissions);
                                                  m_authPermissions = Permissions.None;
                                              }
                                              else
                                              {
                                                  m_authPermissions = Permissions.None;
                                                  Error(result.Error);
                                              }
                                          });
        }

        static void AddPermissions(Permissions p)
        {
            string[] array = GetStringPermissionsArray(p);

            foreach (string a in array)
            {
                if (!m_permissions.Contains(a)) m_permissions.Add(a);
            }
        }

        /// <summary>
        /// Both report false until Init has been called, whatever the login state.
        /// </summary>
        static bool isAuthorized()
        {
            return m_initCalled ? isLoggedIn : false;
        }
        static bool isAuthorizing()
        {
            return m_initCalled ? isLoggingIn : false;
        }
        static bool isLoggedIn { get { return FB.IsLoggedIn; } }
        static bool isLoggingIn { get { return m_onAuthorization; } }

        /// <summary>
        /// True only with a session and every string of the set in the granted list. Sets that map
        /// to no strings, such as Me, InviteFriends, Opponent and None, need only the session.
        /// </summary>
        internal static bool HasPermissions(Permissions permissions)
        {
            if (!isAuthorized()) return false;
            string[] perms = GetStringPermissionsArray(permissions);
            foreach (string s in perms)
            {
                if (!m_permissions.Contains(s)) return false;
            }
            return true;
        }

        static string[] GetStringPermissionsArray(Permissions permissions)
        {
            switch (permissions)
            {
            case Permissions.Me: return new string[] { };
            case Permissions.Friends: return new string[] { "user_friends" };
            case Permissions.InviteFriends: return new string[] { };
            case Permissions.PostPicture: return new string[] { "publish_actions" };
            case Permissions.Share: return new string[] { "publish_actions" };
            }
            return new string[] { };
        }

        static string GetStringPermissions(string[] permArray)
        {
            if (permArray == null) return string.Empty;

            string perms = string.Empty;
            foreach (string s in permArray)
            {
                if (perms.Length > 0) perms += ',';
                perms += s;
            }
            return perms;
        }

        /// <summary>
        /// Unwraps a top-level data member when present, so a friends reply yields its array. A
        /// top-level error member is logged and yields null, as does a null parse result; anything
        /// else is returned whole.
        /// </summary>
        static JsonData GetJSONData(string sjson)
        {
            JsonData json = JsonData.ParseJson(sjson);
            if (json == null) return null;
            JsonData data = json.GetData("data");
            if (data) return data;
            JsonData error = json.GetData("error");
            if (error)
            {
                string errorMessage;
                if (error.GetString("message", out errorMessage))
                {
                    Error("facebook error: " + errorMessage);
                    return null;
                }
                Error("facebook error: no message");
                return null;
            }
            return json;
        }

        private static void Error(string error)
        {
            App.Error("facebook error:" + error);
        }
    }
}
