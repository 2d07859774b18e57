using UnityEngine;
using System;
using System.Collections.Generic;

namespace pellavel.stat
{
	public class Facebook: dr.stat.IStatisticsSystem
	{
		static bool m_initialized = false;

		public void Init()
		{
			if (m_initialized || !dr.Facebook.initialized)
				return;
			
			m_initialized = true;
			StartSession();
		}

		static bool m_onSession = false;
		
		void StartSession()
		{
			if (!m_initialized || m_onSession)
				return;
			
			FB.AppEvents.LogEvent(FB.AppEventName.ActivatedApp);
			
			m_onSession = true;
		}
		
		void StopSession()
		{
			if (!m_initialized)
				return;
			
			if (m_onSession)
			{
				// if not in the middle of buying
#if !UNITY_EDITOR
				if (!App.InApp.onBuyingProducts)
#endif
					m_onSession = false;
			}
		}

		public void OnPause(bool pause)
		{
			if (!m_initialized)
				return;

			if (!pause)
				StartSession();
			else
				StopSession();
		}
		
		public void OnQuit()
		{
			if (!m_initialized)
				return;
		}
		
		public void SendEvent(string eventName, dr.stat.EventPropertyCollection properties)
		{
			if (!m_initialized)
				return;
			
			if (eventName.StartsWith("menu_"))
			{
				var p = ToDictionary2(properties);
				p.Add(FB.AppEventParameterName.ContentID, eventName.Substring(5));
				p.Add(FB.AppEventParameterName.ContentType, "menu");
				FB.AppEvents.LogEvent(FB.AppEventName.ViewedContent, null, p);
			}
			
			FB.AppEvents.LogEvent(eventName, null, ToDictionary(properties));
			switch (eventName)
			{
			case "tutorialComplete":	FB.AppEvents.LogEvent(FB.AppEventName.CompletedTutorial, null, ToDictionary(properties));	break;
			case "missionComplete":
				int missionNum = GetParamAsInt("missionNumber", properties) + 1;
				var p = ToDictionary2(properties);
				p.Add(FB.AppEventParameterName.Level, "Rank" + missionNum);
				FB.AppEvents.LogEvent(FB.AppEventName.AchievedLevel, null, p);
				break;
			case "productPurchased":
				int revenue = GetParamAsInt("revenue", properties);
				FB.AppEvents.LogPurchase((float)revenue * 0.01f, "USD", ToDictionary(properties));
				break;
			case "itemBought":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					if (spentCredits > 0)
						FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "specialOfferBought":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					if (spentCredits > 0)
						FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "weaponUpgrade":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					if (spentCredits > 0)
						FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "weaponFinishUpgrade":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					if (spentCredits > 0)
						FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "chargeEnergy":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "resurrect":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "resurrectSurvival":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "resurrectTournament":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "dailyChallengeExtraTryBought":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			case "tournamentJoin":
				{
					int spentCredits = GetParamAsInt("hc", properties);
					if (spentCredits > 0)
						FB.AppEvents.LogEvent(FB.AppEventName.SpentCredits, spentCredits, ToDictionary(properties));
				}
				break;
			}
		}
		
		public void FlushEvents()
		{
			if (!m_initialized)
				return;
		}

		string GetParam(string name, dr.stat.EventPropertyCollection properties)
		{
			string result = "unknown";
			dr.stat.EventProperty p;
			if (properties.properties.TryGetValue(name, out p))
				result = p.stringValue;
			return result;
		}

		int GetParamAsInt(string name, dr.stat.EventPropertyCollection properties)
		{
			int result = 0;
			dr.stat.EventProperty p;
			if (properties.properties.TryGetValue(name, out p))
				result = p.intValue;
			return result;
		}

		int GetLevelNumber()
		{
			int num;
			if (!Int32.TryParse(dri.App.account.lastCompleteLevelID, out num))
				return 0;
			return num;
		}

		int GetLevelNumber(dr.stat.EventPropertyCollection properties)
		{
			dr.stat.EventPropertyCollection levelProperties;
			if (!properties.subproperties.TryGetValue("level", out levelProperties))
				return 255;

			string lvl = GetParam("levelID", levelProperties);
			string[] lvlID = lvl.Split(new char[]{'#'});
			if (lvlID.Length != 2)
				return 255;

			int num;
			if (!Int32.TryParse(lvlID[1], out num))
				return 255;

			return num;
		}

		Dictionary<string, object> ToDictionary2(dr.stat.EventPropertyCollection properties)
		{
			var result = ToDictionary(properties);
			return result == null ? new Dictionary<string, object>() : result;
		}

		Dictionary<string, object> ToDictionary(dr.stat.EventPropertyCollection properties)
		{
			if (properties == null)
				return null;

			int valueCount = properties.properties.Count + properties.subproperties.Count;
			if (valueCount == 0)
				return null;

			Dictionary<string, object> result = new Dictionary<string, object>(valueCount);
			foreach (var p in properties.properties)
			{
				switch (p.Value.valueType)
				{
				case dr.stat.EventProperty.ValueType.String:
					result.Add(p.Key, p.Value.stringValue);
					break;
				case dr.stat.EventProperty.ValueType.Float:
					result.Add(p.Key, p.Value.floatValue);
					break;
				case dr.stat.EventProperty.ValueType.Int:
					result.Add(p.Key, p.Value.intValue);
					break;
				case dr.stat.EventProperty.ValueType.Bool:
					result.Add(p.Key, p.Value.boolValue ? 1 : 0);
					break;
				default:
					result.Add(p.Key, p.Value.GetValueAsString());
					break;
				}
			}
			foreach (var p in properties.subproperties)
			{
				var p1 = ToDictionary(p.Value);
				if (p1 != null)
					result.Add(p.Key, p1);
			}
			return result;
		}
	}
}
