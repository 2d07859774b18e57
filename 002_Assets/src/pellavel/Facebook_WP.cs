/*
 * Holds a login token and its expiry for a Windows Phone login bridge, persisted in the local 'fb'
 * preferences. Init registers OnAuthorization as the bridge's result callback with a dispatcher
 * that runs actions on the app thread, then loads any saved token. Login starts a login, and
 * OnAuthorization parses the returned query string into a new token and expiry and saves them.
 * isLoggedIn needs a non-empty token that has not yet expired.
 */
using System;
using UnityEngine;

namespace pellavel
{
    public static class Facebook_WP
    {
        private static string m_appID = string.Empty;
        private static string m_accessToken = string.Empty;
        /// <summary>
        /// Earliest DateTime, so isLoggedIn is false before Load runs.
        /// </summary>
        private static DateTime m_expiresAt = new DateTime(0L);

        public static string accessToken { get { return m_accessToken; } }

        public static bool isLoggingIn { get { return m_onLogin; } }
        public static bool isLoggedIn { get { return !string.IsNullOrEmpty(m_accessToken) && m_expiresAt > dri.App.timeUTC; } }

        private static bool m_onLogin = false;

        private static bool m_initialized = false;

        public static void Init(string appID)
        {
            if (m_initialized) return;
            m_appID = appID;
            WindowsPhone.Facebook.WPFacebook.Init(OnAuthorization, delegate(Action action)
                                                            {
                                                                // Actions are dropped when no app-thread invoker is
                                                                // set.
                                                                if (action != null && WindowsPhone.Dispatcher.WPDispatcher.InvokeOnAppThread != null)
                                                                {
                                                                    WindowsPhone.Dispatcher.WPDispatcher.InvokeOnAppThread(action);
                                                                }
                                                            });
            Load();
            m_initialized = true;
        }

        public static void Login(string permissions)
        {
            if (!m_initialized) return;
            m_onLogin = true;
            WindowsPhone.Facebook.WPFacebook.Login(m_appID, permissions);
        }

        public static void Logout()
        {
            ClearToken();
            Save();
        }

        static void Load()
        {
            dr.PlayerPreferences.Prefs prefs = dri.App.prefs.GetLocalPrefs("fb");
            m_accessToken = prefs.GetString("accessToken");
            m_expiresAt = prefs.GetTime("accessTokenExpiresAt");
        }
        /// <summary>
        /// Setting the expiry to now rather than leaving it makes isLoggedIn false at once.
        /// </summary>
        static void ClearToken()
        {
            m_accessToken = string.Empty;
            m_expiresAt = dri.App.timeUTC;
        }
        static void Save()
        {
            dr.PlayerPreferences.Prefs prefs = dri.App.prefs.GetLocalPrefs("fb");
            prefs.SetString(m_accessToken, "accessToken");
            prefs.SetTime(m_expiresAt, "accessTokenExpiresAt");
        }
        /// <summary>
        /// Clears and saves the token first, so empty or malformed results leave the user logged
        /// out. Only the text after the last '?' is read, split at '&amp;' and then at '='; pieces
        /// without exactly one '=' are skipped. Both access_token and expires_in must be found, or
        /// the token is cleared again before saving.
        /// </summary>
        static void OnAuthorization(string data)
        {
            m_onLogin = false;
            ClearToken();
            Save();
            if (string.IsNullOrEmpty(data)) return;

            data = WWW.UnEscapeURL(data);
            int argInd = data.LastIndexOf("?");
            if (argInd == -1)
            {
                return;
            }

            data = data.Substring(argInd + 1);

            string[] args = data.Split('&');

            int tokensGot = 0;
            foreach (string arg in args)
            {
                string[] pair = arg.Split('=');
                if (pair.Length != 2)
                    continue;

                string key = pair[0];
                string val = pair[1];

                switch (key)
                {
                case "access_token":
                    m_accessToken = val;
                    ++tokensGot;
                    break;
                // An unparseable expires_in counts as one day (86400 s). Lifetimes over two days
                // lose one day: 5184000 becomes 5097600, while 100000 is kept because 100000 -
                // 86400 is not over 86400.
                case "expires_in":
                    int expiresIn;
                    const int oneDay = 60 * 60 * 24;
                    if (!Int32.TryParse(val, out expiresIn))
                        expiresIn = oneDay;
                    if (expiresIn - oneDay > oneDay)
                        expiresIn -= oneDay;
                    m_expiresAt = dri.App.timeUTC + TimeSpan.FromSeconds(expiresIn);
                    ++tokensGot;
                    break;
                }
            }

            if (tokensGot != 2)
                ClearToken();
            Save();
        }
    }
}
