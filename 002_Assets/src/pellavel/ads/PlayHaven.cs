/*
 * State is static and shared across instances. Interstitials go LoadAd, then ShowAd, per AdPlace.
 * More-games content uses one shared placement and needs no prior load. At most one ContentView
 * exists at a time, and its destruction clears that slot, reports the dismissal and then runs the
 * dismiss callback. Statistics events keep only their names.
 */
using UnityEngine;
using System.Collections.Generic;

namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// PlayHaven: interstitial content at the ad places, "more games" content, and a statistics system.
	// No PlayHaven SDK is in the project: a content request is kept per placement, shown content is a
	// view object that closes on the next frame and reports its dismissal. Statistics events are kept and
	// sent (printed) when flushed, as the session pauses or ends.
	//----------------------------------------------------------------------------------------------------
	public class PlayHaven : IAdSystem, IMoreAppAd, dr.stat.IStatisticsSystem
	{
		private static bool m_initialized = false;
		private static OnDismissAds m_dismissCallback;

		/// <summary>
		/// One flag per AdPlace value, all eleven, for interstitials and for more-games loads.
		/// </summary>
		private static bool[] m_contentLoaded = new bool[11];
		private static bool[] m_moreAppLoaded = new bool[11];
		private static ContentView m_contentView = null;
		private static List<string> m_events = new List<string>();

		const string MORE_GAMES_PLACEMENT = "more_games";

		//----------------------------------------------------------------------------------------------------
		public void Init(OnDismissAds dismissCallback, bool testMode, bool enableLogging)
		{
			if(m_initialized)
				return;

			m_dismissCallback = dismissCallback;

			m_initialized = true;
		}

		//----------------------------------------------------------------------------------------------------
		// IAdSystem
		//----------------------------------------------------------------------------------------------------
		bool IAdSystem.LoadAd(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;

			m_contentLoaded[(int)adPlace] = true;
			return true;
		}

		bool IAdSystem.ShowAd(AdPlace adPlace)
		{
			// ShowAd fails unless LoadAd was called for this place since the last successful show.
			if(!m_initialized || !m_contentLoaded[(int)adPlace])
				return false;

			if(!ShowContent(GetPlacement(adPlace)))
				return false;

			// The flag is cleared only after content is shown, so a show refused because a view is
			// open keeps the load for a retry.
			m_contentLoaded[(int)adPlace] = false;
			return true;
		}

		//----------------------------------------------------------------------------------------------------
		// IMoreAppAd
		//----------------------------------------------------------------------------------------------------
		int IMoreAppAd.GetMoreAppBadges(AdPlace adPlace)
		{
			// Badges are always zero, so callers rely on MoreAppAvailableWhenZero, which is true
			// once Init has run.
			return 0;
		}

		bool IMoreAppAd.MoreAppAvailableWhenZero(AdPlace adPlace)
		{
			return m_initialized;
		}

		bool IMoreAppAd.LoadMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;

			m_moreAppLoaded[(int)adPlace] = true;
			return true;
		}

		bool IMoreAppAd.ShowMoreApp(AdPlace adPlace)
		{
			if(!m_initialized)
				return false;

			// Unlike ShowAd, this does not check the loaded flag; the flag is only set and
			// cleared.
			if(!ShowContent(MORE_GAMES_PLACEMENT))
				return false;

			m_moreAppLoaded[(int)adPlace] = false;
			return true;
		}

		//----------------------------------------------------------------------------------------------------
		// dr.stat.IStatisticsSystem
		//----------------------------------------------------------------------------------------------------
		public void OnPause(bool pause)
		{
			// Events are flushed when the game pauses, not when it resumes.
			if(pause)
				FlushEvents();
		}

		public void OnQuit()
		{
			FlushEvents();
		}

		public void SendEvent(string eventName, dr.stat.EventPropertyCollection properties)
		{
			if(!m_initialized)
				return;

			// The properties are dropped and only the name is queued.
			m_events.Add(eventName);
		}

		public void FlushEvents()
		{
			if(!m_initialized || m_events.Count == 0)
				return;

			// Queued names are printed as one comma-separated line, for example "a, b", and the
			// queue is then cleared.
			Debug.Log("PlayHaven: events " + string.Join(", ", m_events.ToArray()));
			m_events.Clear();
		}

		//----------------------------------------------------------------------------------------------------
		// content
		//----------------------------------------------------------------------------------------------------
		static bool ShowContent(string placement)
		{
			// An open view blocks new content, whether interstitial or more-games.
			if(m_contentView)
				return false;

			GameObject view = new GameObject("PlayHaven_" + placement);
			m_contentView = view.AddComponent<ContentView>();
			m_contentView.placement = placement;

			// The display is reported as soon as the view object exists.
			DR_STAT.OnPlayHavenDisplay(placement);
			return true;
		}

		static void OnDismissContent(string placement, string dismissType)
		{
			// The slot is cleared before the callback runs, so the callback can show new content
			// at once.
			m_contentView = null;

			DR_STAT.OnPlayHavenDismsiss(placement, dismissType);

			if(m_dismissCallback != null)
				m_dismissCallback();
		}

		static string GetPlacement(AdPlace adPlace)
		{
			// Each AdPlace maps to a lower-case placement name, and a value outside the enum gives
			// an empty string.
			switch(adPlace)
			{
				case AdPlace.AppLaunch:			return "app_launch";
				case AdPlace.AppResume:			return "app_resume";
				case AdPlace.BankOpen:			return "bank_open";
				case AdPlace.IAPCancelled:		return "iap_cancelled";
				case AdPlace.Options:			return "options";
				case AdPlace.ReturnToMap:		return "return_to_map";
				case AdPlace.ShopOpen:			return "shop_open";
				case AdPlace.StageComplete:		return "stage_complete";
				case AdPlace.TutorialStart:		return "tutorial_start";
				case AdPlace.TutorialSkip:		return "tutorial_skip";
				case AdPlace.TutorialEnd:		return "tutorial_end";
				default:						return string.Empty;
			}
		}

		//----------------------------------------------------------------------------------------------------
		// shown content: closes on the next frame (or when its object goes with a level load)
		//----------------------------------------------------------------------------------------------------
		class ContentView : MonoBehaviour
		{
			public string placement = string.Empty;

			void Update()
			{
				// The view destroys itself on its first Update, so it lives one frame.
				Object.Destroy(gameObject);
			}

			void OnDestroy()
			{
				// OnDestroy also runs when a level load removes the object, so every view reports
				// its dismissal exactly through here, with a fixed dismiss type.
				OnDismissContent(placement, "CloseButtonTriggered");
			}
		}
	}
}
