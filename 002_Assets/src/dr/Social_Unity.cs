/*
 * Implements ISocialProvider on top of UnityEngine.Social, after Init activates the Google Play
 * Games platform, so Init has to run before the other calls. Unity's bool success callbacks are
 * turned into an error string that is null on success. Submission handlers also get the ID back,
 * so the caller can mark the matching entry. Loaded data is copied into small private Achievement
 * and Leaderboard classes that hold only an ID and a value.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace dr
{
public class Social_Unity : ISocialProvider
{
    // NOTE: container of UnityEngine.SocialPlatforms.IAchievement and UnityEngine.SocialPlatforms.IScore use Real class names
    class Achievement : IAchievement
    {
        string m_id;
        float m_percentCompleted;

        public Achievement(string _id, float completed)
        {
            m_id = _id;
            m_percentCompleted = completed;
        }

        public string id
        {
            get
            {
                return m_id;
            }
        }

        public float percentCompleted
        {
            get
            {
                return m_percentCompleted;
            }
        }
    }

    /// <summary>
    /// Holds only the local player's score for one leaderboard ID.
    /// </summary>
    class Leaderboard : ILeaderboard
    {
        string m_id;
        long m_value;

        public Leaderboard(string _id, long v)
        {
            m_id = _id;
            m_value = v;
        }

        public string id
        {
            get
            {
                return m_id;
            }
        }

        public long value
        {
            get
            {
                return m_value;
            }
        }
    }

    /// <summary>
    /// Reads the platform's local user directly, so it also reflects sign-ins made outside
    /// Authenticate.
    /// </summary>
    public bool authenticated
    {
        get { return UnityEngine.Social.localUser.authenticated; }
    }

    public string userID
    {
        get
        {
            return UnityEngine.Social.localUser.id;
        }
    }

    public virtual void Init()
    {
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    public void Authenticate(Action<string> handler)
    {
        // When already signed in, the handler runs at once with a null error and the platform is
        // not called.
        if (authenticated)
        {
            if (handler != null )
            {
                handler(null);
            }
        }
        else
        {
            UnityEngine.Social.localUser.Authenticate(delegate(bool success)
            {
                if (handler != null)
                    handler(success ? null : "unknown error");
            });
        }
    }

    public void LoadAchievements(string[] ids, Action<IAchievement[], string> handler)
    {
        // Without a handler nothing is loaded and nothing is reported. With a handler but no IDs,
        // the handler gets an "invalid params" error.
        if (ids != null && ids.Length > 0 && handler != null)
        {
            Debug.Log( "LoadAchievements" );
            UnityEngine.Social.LoadAchievements(delegate(UnityEngine.SocialPlatforms.IAchievement[] achievements)
            {
                Debug.Log( "LoadAchievements callback" );

                if (achievements == null)
                {
                    handler(null, "unknown error");
                }
                else
                {
                    // The platform returns all of the player's achievements. Only those whose ID
                    // was requested are passed on, with the percentage narrowed to float.
                    List<string> idList = new List<string>(ids);
                    List<Social_Unity.Achievement> result = new List<Achievement>(achievements.Length);
                    foreach (var a in achievements)
                    {
                        Debug.Log( "LoadAchievements: id="+a.id+" percent="+a.percentCompleted );
                        if (idList.Contains(a.id))
                        {
                            Debug.Log( "LoadAchievements added" );
                            result.Add(new Social_Unity.Achievement(a.id, (float) a.percentCompleted));
                        }
                    }
                    handler(result.ToArray(), null);
                }
            });

        }
        else if (handler != null)
        {
            handler(null, "invalid params");
        }
    }

    public void LoadLeaderboard(string id, Action<ILeaderboard, string> handler)
    {
        if (!string.IsNullOrEmpty(id) && handler != null)
        {
            Debug.Log( "LoadLeaderboard id="+id );

            // The scores are scanned for the entry whose user ID matches the local user, and the
            // first match is used.
            UnityEngine.Social.LoadScores(id, delegate (UnityEngine.SocialPlatforms.IScore[] scores)
            {
                Debug.Log( "LoadScores" );

                Social_Unity.Leaderboard result = null;
                if (scores != null)
                {
                    foreach (var s in scores)
                    {
                        Debug.Log( "LoadScores: user="+s.userID + " value="+s.value );
                        if (s.userID == userID)
                        {
                            Debug.Log( "LoadScores added" );
                            result = new Social_Unity.Leaderboard(id, s.value);
                            break;
                        }
                    }
                }
                // Success is signalled with an empty string rather than null, so callers test with
                // IsNullOrEmpty. When no score matches, the result is null and the error is "no
                // score".
                handler(result, (result == null ? "no score" : string.Empty));
            });
        }
        else if (handler != null)
        {
            handler(null, "invalid params");
        }
    }

    /// <summary>
    /// The handler receives the ID together with the error, so one callback can serve every
    /// submission.
    /// </summary>
    public void SubmitAchievement(string id, float percent, Action<string, string> handler)
    {
        Debug.Log( "SubmitAchievement: id=" + id + " percent="+percent );
        UnityEngine.Social.ReportProgress(id, percent, delegate(bool success)
        {
            if (handler != null)
                handler(id, success ? null : "unknown error");
        });
    }

    public void SubmitLeaderboard(string id, long value, Action<string, string> handler)
    {
        Debug.Log( "SubmitLeaderboard: id=" + id + " value="+value );
        // ReportScore takes the value before the leaderboard ID.
        UnityEngine.Social.ReportScore(value, id, delegate(bool success)
        {
            if (handler != null)
                handler(id, success ? null : "unknown error");
        });
    }

    public void ShowAchievementsUI()
    {
        UnityEngine.Social.ShowAchievementsUI();
    }

    public void ShowLeaderboardUI()
    {
        UnityEngine.Social.ShowLeaderboardUI();
    }
}
}
