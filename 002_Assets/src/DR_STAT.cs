/*
 * Sends game events to StatSystem: each On... method packs values into an EventPropertyCollection
 * under literal keys and passes it with a literal event name to StatSystem.SendEvent, or passes
 * null when there is nothing to attach. Level events build a shared payload with
 * CreateLevelStatEvents, which reads the current account and global parameters from DR_APP and
 * nests the data under "level". Callers then add top-level keys such as duration and reason.
 * GenLevelEventName appends "Survival" or "Tournament" to some level event names, based on the
 * level's progress. The class keeps no state, and SendEvent lets other code post any event through
 * the same sink.
 */
using dr;
using dr.stat;
using UnityEngine;


public static class DR_STAT
{
	/// <summary>
	/// Read through from StatSystem on every access; nothing is cached here.
	/// </summary>
	public static int cumulativeDay
	{
		get { return StatSystem.cumulativeDay; }
	}

	public static int totalDays
	{
		get { return StatSystem.totalDays; }
	}

	/// <summary>
	/// A menuName of "shop" produces the event "menu_shop", with no properties.
	/// </summary>
	public static void OnMenuEnter(string menuName)
	{
		StatSystem.SendEvent("menu_" + menuName, null);
	}

	/// <summary>
	/// Same pattern as menus, using the "window_" prefix.
	/// </summary>
	public static void OnWindowOpen(string windowName)
	{
		StatSystem.SendEvent("window_" + windowName, null);
	}

	/// <summary>
	/// Only the ID and the revenue are sent.
	/// </summary>
	public static void OnProductPurchased(string productID, int revenue)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("id", productID);
		props.AddProperty("revenue", revenue);
		StatSystem.SendEvent("productPurchased", props);
	}
	public static void OnProductPurchaseFail(string productID, int errorCode, int revenue)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("id", productID);
		props.AddProperty("error", errorCode);
		props.AddProperty("revenue", revenue);
		StatSystem.SendEvent("productPurchaseFailed", props);
	}

	/// <summary>
	/// Carries the same keys as the purchase-failure event; only the event name differs.
	/// </summary>
	public static void OnProductReceiptValidationFail(string productID, int errorCode, int revenue)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("id", productID);
		props.AddProperty("error", errorCode);
		props.AddProperty("revenue", revenue);
		StatSystem.SendEvent("productReceiptValidataionFailed", props);
	}


	/// <summary>
	/// "sc" carries price.cash and "hc" carries price.coins, the pairing used throughout this
	/// class. An item that tests false sends nothing.
	/// </summary>
	public static void OnBuyShopItem(ShopItemBase si)
	{
		if (!si)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("id", si.productID);
		props.AddProperty("sc", si.price.cash);
		props.AddProperty("hc", si.price.coins);
		StatSystem.SendEvent("itemBought", props);
	}

	/// <summary>
	/// "revenue" here holds the in-app price in US cents, the same key the purchase events use.
	/// </summary>
	public static void OnSpecialOfferShown(ShopItemBase offer)
	{
		if (!offer)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("id", offer.productID);
		props.AddProperty("sc", offer.price.cash);
		props.AddProperty("hc", offer.price.coins);
		props.AddProperty("revenue", offer.inApp_priceInUSDCents);
		StatSystem.SendEvent("specialOfferShown", props);
	}

	public static void OnSpecialOfferBuy(ShopItemBase offer)
	{
		if (!offer)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("id", offer.productID);
		props.AddProperty("sc", offer.price.cash);
		props.AddProperty("hc", offer.price.coins);
		props.AddProperty("revenue", offer.inApp_priceInUSDCents);
		StatSystem.SendEvent("specialOfferBought", props);
	}

	public static void OnChargeEnergy(int coins)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("hc", coins);
		StatSystem.SendEvent("chargeEnergy", props);
	}

	public static void OnUpgradeWeapon(WeaponState weaponState, WeaponState.ParamType type, Money cost)
	{
		if (!weaponState)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("id", weaponState.weapon._WeaponID);

		// Only the four listed parameter types are reported; any other value returns without
		// sending.
		switch (type)
		{
			case WeaponState.ParamType.Damage:
				props.AddProperty("param", "damage");
				break;
			case WeaponState.ParamType.Accuracy:
				props.AddProperty("param", "accuracy");
				break;
			case WeaponState.ParamType.Range:
				props.AddProperty("param", "range");
				break;
			case WeaponState.ParamType.Clip:
				props.AddProperty("param", "clip");
				break;
			default:
				return;
		}

		// Reports the level being bought: a stored count of 2 is sent as 3. (int)type must be a
		// valid index into upgrades.
		props.AddProperty("paramValue", weaponState.upgrades[(int)type] + 1);
		props.AddProperty("sc", cost.cash);
		props.AddProperty("hc", cost.coins);
		StatSystem.SendEvent("weaponUpgrade", props);
	}

	public static void OnFinishWeaponUpgrade(WeaponState weaponState, WeaponState.ParamType type, int timeLeft, int coins)
	{
		if (!weaponState)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("id", weaponState.weapon._WeaponID);

		switch (type)
		{
			case WeaponState.ParamType.Damage:
				props.AddProperty("param", "damage");
				break;
			case WeaponState.ParamType.Accuracy:
				props.AddProperty("param", "accuracy");
				break;
			case WeaponState.ParamType.Range:
				props.AddProperty("param", "range");
				break;
			case WeaponState.ParamType.Clip:
				props.AddProperty("param", "clip");
				break;
			default:
				return;
		}

		// The stored count is sent without +1, unlike the upgrade-start event.
		props.AddProperty("paramValue", weaponState.upgrades[(int)type]);
		// Integer division truncates, so 150 is sent as 2 and 59 as 0.
		props.AddProperty("timeLeft", timeLeft / 60);
		props.AddProperty("hc", coins);
		StatSystem.SendEvent("weaponFinishUpgrade", props);
	}

	public static void OnBackpackSlotUnlock(int slotIndex)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("slotIndex", slotIndex);
		StatSystem.SendEvent("backpackSlotUnlock", props);
	}

	/// <summary>
	/// A null mission sends nothing.
	/// </summary>
	public static void OnMissionTaskComplete(MissionState mission, int taskNumber)
	{
		if (mission == null)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("missionNumber", mission.missionNumber);
		props.AddProperty("taskNumber", taskNumber);
		StatSystem.SendEvent("missionTaskComplete", props);
	}

	public static void OnMissionComplete(MissionState mission)
	{
		if (mission == null)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("missionNumber", mission.missionNumber);
		StatSystem.SendEvent("missionComplete", props);
	}

	public static void OnLocationUnlocked(string locationID, string by)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("locationID", locationID);
		props.AddProperty("by", by);
		StatSystem.SendEvent("locationUnlocked", props);
	}

	public static void OnResetStageProgress()
	{
		StatSystem.SendEvent("resetStageProgress", null);
	}

	/// <summary>
	/// The inventory supplies grenade and medkit counts; with null level states the payload has no
	/// run statistics. On a survival level the name becomes "levelStartSurvival".
	/// </summary>
	public static void OnLevelStart(Level level, Inventory inventory)
	{
		var props = CreateLevelStatEvents(level, null, inventory);
		StatSystem.SendEvent(GenLevelEventName("levelStart", level), props);
	}

	/// <summary>
	/// Passing no inventory makes CreateLevelStatEvents read the counts from the account.
	/// </summary>
	public static void OnLevelComplete(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);
		props.AddProperty("duration", duration);

		StatSystem.SendEvent(GenLevelEventName("levelComplete", level), props);
	}

	public static void OnLevelDefeat(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);

		// Without level states the reason is the literal "none".
		if (lstates != null)
			props.AddProperty("reason", lstates.Player_Death);
		else
			props.AddProperty("reason", "none");

		props.AddProperty("duration", duration);

		StatSystem.SendEvent(GenLevelEventName("levelDefeat", level), props);
	}

	public static void OnLevelRestart(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);
		props.AddProperty("duration", duration);

		StatSystem.SendEvent(GenLevelEventName("levelRestart", level), props);
	}

	public static void OnLevelLeave(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);
		props.AddProperty("duration", duration);

		StatSystem.SendEvent(GenLevelEventName("levelLeave", level), props);
	}

	/// <summary>
	/// Returns unless both level and lstates are present. levelID, death and resurrect are sent at
	/// the top level as well as inside "level".
	/// </summary>
	public static void OnResurrect(Level level, LevelStates lstates, int cost)
	{
		if (level == null || lstates == null)
			return;

		var props = CreateLevelStatEvents(level, lstates, null);
		props.AddProperty("levelID", level._LevelID);
		props.AddProperty("death", lstates.Player_Death);
		props.AddProperty("resurrect", lstates.Player_Resurrect);
		props.AddProperty("hc", cost);

		// Tournament is tested before survival, the opposite order to GenLevelEventName, so a
		// progress matching both is named "resurrectTournament" here. p is tested before levelType
		// is read.
		dr.LevelProgress p = LevelProgressHelper.GetProgress(level);
		if (LevelProgressHelper.IsTournament(p))
			StatSystem.SendEvent("resurrectTournament", props);
		else if (LevelProgressHelper.IsSurvival(p))
			StatSystem.SendEvent("resurrectSurvival", props);
		else if (p && p.levelType == LevelProgress.LevelType.Tutorial)
			StatSystem.SendEvent("resurrectTutorial", props);
		else
			StatSystem.SendEvent("resurrect", props);
	}

	/// <summary>
	/// The daily challenge start and complete names get no mode suffix, while dailyChallengeDefeat
	/// below does.
	/// </summary>
	public static void OnDailyChallengeStart(Level level, Inventory inventory)
	{
		var props = CreateLevelStatEvents(level, null, inventory);
		StatSystem.SendEvent("dailyChallengeStart", props);
	}

	public static void OnDailyChallengeComplete(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);
		props.AddProperty("duration", duration);

		StatSystem.SendEvent("dailyChallengeComplete", props);
	}

	public static void OnDaliyChallengeExtraTryBougth(int coins)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("hc", coins);
		StatSystem.SendEvent("dailyChallengeExtraTryBought", props);
	}

	/// <summary>
	/// "extra" is sent as a bool beside the reward's product ID.
	/// </summary>
	public static void OnDaliyChallengeReward(ShopItemBase si, bool extra)
	{
		if (!si)
			return;

		var props = new EventPropertyCollection();
		props.AddProperty("id", si.productID);
		props.AddProperty("extra", extra);
		StatSystem.SendEvent("dailyChallengeReward", props);
	}

	public static void OnDailyChallengeDefeat(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);

		if (lstates != null)
			props.AddProperty("reason", lstates.Player_Death);
		else
			props.AddProperty("reason", "none");

		props.AddProperty("duration", duration);

		StatSystem.SendEvent(GenLevelEventName("dailyChallengeDefeat", level), props);
	}

	/// <summary>
	/// Special and tournament starts use fixed names without a suffix.
	/// </summary>
	public static void OnSpecialLevelStart(Level level, Inventory inventory)
	{
		var props = CreateLevelStatEvents(level, null, inventory);
		StatSystem.SendEvent("specialLevelStart", props);
	}

	public static void OnTournamentLevelStart(Level level, Inventory inventory)
	{
		var props = CreateLevelStatEvents(level, null, inventory);
		StatSystem.SendEvent("tournamentLevelStart", props);
	}

	public static void OnSpecialLevelComplete(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);
		props.AddProperty("duration", duration);

		StatSystem.SendEvent("specialLevelComplete", props);
	}

	public static void OnSpecialLevelDefeat(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);

		if (lstates != null)
			props.AddProperty("reason", lstates.Player_Death);
		else
			props.AddProperty("reason", "none");

		props.AddProperty("duration", duration);

		StatSystem.SendEvent(GenLevelEventName("specialLevelDefeat", level), props);
	}

	public static void OnTutorialStart(Level level, Inventory inventory)
	{
		var props = CreateLevelStatEvents(level, null, inventory);
		StatSystem.SendEvent("tutorialStart", props);
	}

	public static void OnTutorialSkip(Level level, LevelStates lstates, float duration)
	{
		var props = CreateLevelStatEvents(level, lstates, null);

		// The reason is "safePlace" when the safe place was reached, otherwise the death value,
		// and "none" without level states.
		if (lstates != null)
			props.AddProperty("reason", lstates.safePlaceReached ? "safePlace" : lstates.Player_Death);
		else
			props.AddProperty("reason", "none");

		props.AddProperty("duration", duration);

		StatSystem.SendEvent("tutorialSkip", props);
	}

	public static void OnTutorialComplete(Level level, LevelStates lstates, float duration)
	{
		// Sends only the shared level payload.
		var props = CreateLevelStatEvents(level, lstates, null);
		StatSystem.SendEvent("tutorialComplete", props);
	}

	public static void OnIntroStart()
	{
		StatSystem.SendEvent("introStart", null);
	}

	public static void OnIntroSkip(int frame)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("frame", frame);
		StatSystem.SendEvent("introSkip", props);
	}

	public static void OnIntroComplete()
	{
		StatSystem.SendEvent("introComplete", null);
	}

	public static void OnAdColonyRewardGot(string currencyName, int amount)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("currency", currencyName);
		props.AddProperty("amount", amount);
		StatSystem.SendEvent("adColonyReward", props);
	}

	public static void OnPlayHavenDismsiss(string requestType, string dismissType)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("dismissType", dismissType);
		// requestType becomes part of the event name, for example "playHavenDismiss_" +
		// requestType.
		StatSystem.SendEvent("playHavenDismiss_" + requestType, props);
	}

	public static void OnPlayHavenDisplay(string requestType)
	{
		StatSystem.SendEvent("playHavenDisplay_" + requestType, null);
	}

	/// <summary>
	/// Joins the true flags with '_' and never adds a leading separator. Both flags give
	/// "levels_days", one flag gives "levels" or "days", and neither gives "none".
	/// </summary>
	private static string RateUsReason(bool levels, bool days)
	{
		string reason = string.Empty;
		if (levels)
		{
			if (reason.Length > 0)
				reason += '_';
			reason += "levels";
		}

		if (days)
		{
			if (reason.Length > 0)
				reason += '_';
			reason += "days";
		}

		if (reason == string.Empty)
			reason = "none";

		return reason;
	}

	/// <summary>
	/// The three rate-us events share their properties and differ only in the event name.
	/// </summary>
	public static void OnRateUs_Rated(int promptNumber, bool levels, bool days)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("promptNumber", promptNumber);
		props.AddProperty("promptReason", RateUsReason(levels, days));
		StatSystem.SendEvent("rateUsRated", props);
	}

	public static void OnRateUs_Later(int promptNumber, bool levels, bool days)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("promptNumber", promptNumber);
		props.AddProperty("promptReason", RateUsReason(levels, days));
		StatSystem.SendEvent("rateUsLater", props);
	}

	public static void OnRateUs_Never(int promptNumber, bool levels, bool days)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("promptNumber", promptNumber);
		props.AddProperty("promptReason", RateUsReason(levels, days));
		StatSystem.SendEvent("rateUsNever", props);
	}

	public static void OnShare(string platform)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("platform", platform);
		StatSystem.SendEvent("share", props);
	}

	public static void LogFBFriends(int friendCount)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("friendCount", friendCount);

		StatSystem.SendEvent("facebookFriends", props);
	}

	public static void OnJoinTournament(string tournamnetID, Money joinCost)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("tournament", tournamnetID);
		// A null joinCost is reported as 0 for both "sc" and "hc".
		props.AddProperty("sc", joinCost != null ? joinCost.cash : 0);
		props.AddProperty("hc", joinCost != null ? joinCost.coins : 0);
		StatSystem.SendEvent("tournamentJoin", props);
	}

	public static void OnClaimTournamentReward(string tournamnetID, Money money, string shopItemID)
	{
		var props = new EventPropertyCollection();
		props.AddProperty("tournament", tournamnetID);
		// Same null handling as tournamentJoin; shopItemID is passed through as it is.
		props.AddProperty("sc", money != null ? money.cash : 0);
		props.AddProperty("hc", money != null ? money.coins : 0);
		props.AddProperty("item", shopItemID);
		StatSystem.SendEvent("tournamentReward", props);
	}

	//Time stamps
	public static void OnTimeEvent_15() 
	{
		StatSystem.SendEvent("timeEvent_15", null);
	}

	public static void OnTimeEvent_30() 
	{
		StatSystem.SendEvent("timeEvent_30", null);
	}

	public static void OnTimeEvent_60() 
	{
		StatSystem.SendEvent("timeEvent_60", null);
	}

	public static void OnCHD(string reason, Money m, Money hm) 
	{
		var props = new EventPropertyCollection();
		// m and hm are dereferenced directly, so both must be non-null. hm goes under "hsc" and
		// "hhc".
		props.AddProperty("reason", reason);
		props.AddProperty("sc", m.cash);
		props.AddProperty("hc", m.coins);
		props.AddProperty("hsc", hm.cash);
		props.AddProperty("hhc", hm.coins);
		StatSystem.SendEvent("chd",props);
	}

	public static void OnDebug(string type, string data)
	{
		var props = new EventPropertyCollection();
		// type and data are sent as free-form strings under the event "debug".
		props.AddProperty("type", type);
		props.AddProperty("data", data);
		StatSystem.SendEvent("debug",props);
	}


	public static void SendEvent(string eventName, EventPropertyCollection collection)
	{
		// Lets callers send any event name with a collection they built themselves, bypassing the
		// helpers above.
		StatSystem.SendEvent(eventName, collection);
	}

	//internal logic
	static EventPropertyCollection CreateLevelStatEvents(Level level, LevelStates lstates, Inventory inventory)
	{
		// Builds the "level" payload from the account's equipped gear and mission, plus run
		// statistics when lstates is given. The weapon ID comes from the global definition looked
		// up by the state's uid, and each stat is -1 when no weapon is equipped.
		var weaponState = DR_APP.account.equippedWeapon;
		dr.Weapon gun = weaponState != null ? DR_APP.globalParams.GetWeaponByUID(weaponState.uid) : null;
		int gunDmg = weaponState != null ? weaponState.damage : -1;
		int gunAccur = weaponState != null ? weaponState.accuracy : -1;
		int gunRange = weaponState != null ? weaponState.range : -1;
		int gunClip = weaponState != null ? weaponState.clip : -1;

		var subPropLevel = new EventPropertyCollection();
		subPropLevel.AddProperty("levelID", level ? level._LevelID : "none");
		subPropLevel.AddProperty("weaponID", gun ? gun._WeaponID : "none");
		subPropLevel.AddProperty("weaponDamage", gunDmg);
		subPropLevel.AddProperty("weaponAccuracy", gunAccur);
		subPropLevel.AddProperty("weaponRange", gunRange);
		subPropLevel.AddProperty("weaponClip", gunClip);
		// ToString on the first term keeps the chain as string concatenation rather than int +
		// char arithmetic. Stats 5, 3, 2 and 4 give "5_3_2_4", and no weapon gives "-1_-1_-1_-1".
		subPropLevel.AddProperty("weaponParams",
								 gunDmg.ToString() + '_' + gunAccur + '_' + gunRange + '_' + gunClip);
		// An inventory given by start events supplies the counts. Otherwise the account is read,
		// with -1 grenades when none are equipped.
		if (inventory)
		{
			subPropLevel.AddProperty("grenadeCount", inventory.grenades);
			subPropLevel.AddProperty("medicCount", inventory.firstAidKit);
		}
		else
		{
			subPropLevel.AddProperty("grenadeCount",
									 DR_APP.account.equippedGrenade != null ? DR_APP.account.equippedGrenade.count : -1);
			subPropLevel.AddProperty("medicCount", DR_APP.account.firstAidKit);
		}

		subPropLevel.AddProperty("batteryCount", DR_APP.account.batteries);
		
		// The account's mission is read without a null check. A suit UID that finds no definition
		// is reported as "none".
		subPropLevel.AddProperty("missionNumber", DR_APP.account.mission.missionNumber);
		subPropLevel.AddProperty("rank", DR_APP.account.mission.rank);
		var suit = DR_APP.globalParams.GetSuitByUID(DR_APP.account.equippedSuit);
		subPropLevel.AddProperty("suitID", suit ? suit._SuitID : "none");

		//complete / defeat / etc....
		if (lstates != null)
		{
			// These keys appear only when lstates is given, so start payloads never contain them.
			subPropLevel.AddProperty("dead", lstates.Player_Dead);
			subPropLevel.AddProperty("death", lstates.Player_Death);
			subPropLevel.AddProperty("safePlaceReached", lstates.safePlaceReached);
			subPropLevel.AddProperty("grenadesUsed", lstates.usedGrenadeCount);
			subPropLevel.AddProperty("medicUsed", lstates.usedMedkitCount);
			subPropLevel.AddProperty("resurrecCount", lstates.Player_Resurrect);
			subPropLevel.AddProperty("metersRunned", lstates.metersRunned);
			subPropLevel.AddProperty("maxExplodedZombies", lstates.maxExplodedZombies);
			subPropLevel.AddProperty("zombieKilled_W", lstates.zombieKilled_Weapon);
			subPropLevel.AddProperty("zombieKilled_H", lstates.zombieKilled_Headshot);
			subPropLevel.AddProperty("zombieKilled_G", lstates.zombieKilled_Grenade);
			subPropLevel.AddProperty("fatZombieKilled_W", lstates.fatZombieKilled_Weapon);
			subPropLevel.AddProperty("fatZombieKilled_H", lstates.fatZombieKilled_Headshot);
			subPropLevel.AddProperty("fatZombieKilled_G", lstates.fatZombieKilled_Grenade);
			subPropLevel.AddProperty("zombieKilled_Total", lstates.totalZombieKilled);
			subPropLevel.AddProperty("cashPickedCount", lstates.cashPickedCount);
			subPropLevel.AddProperty("rboxesPicked", lstates.randomBoxPicked);

			// The reward breakdown from GetRewards is sent under the "reward_" keys.
			LevelStates.LevelReward lReward = lstates.GetRewards();
			subPropLevel.AddProperty("reward_Kill", lReward.zombieKilled);
			subPropLevel.AddProperty("reward_Headshot", lReward.zombieKilled_Headshot);
			subPropLevel.AddProperty("reward_Grenade", lReward.zombieKilled_Grenade);
			subPropLevel.AddProperty("reward_Cash", lReward.cashPicked);
			subPropLevel.AddProperty("reward_Total", lReward.total);

			ShopItemBase[] items = lstates.randomItems;
			// A null randomItems array omits all five "backpack_" keys, while an empty array sends
			// them as zeros.
			if (items != null)
			{
				Money moneySum = new Money(0, 0);
				int nGrenades = 0;
				int nMedkits = 0;
				int nBatteries = 0;
				foreach (var item in items)
				{
					// Entries that test false add neither money nor counts.
					if (!item)
						continue;

					moneySum += item.money;

					// Only the first entry (index 0) of each item is classified. Items of other
					// types still add their money to the sum.
					int amount = item.GetItemAmount(0);
					ShopHelpers.ItemType itemType = ShopHelpers.GetType(item.GetItemUID(0));
					switch (itemType)
					{
						case ShopHelpers.ItemType.Grenade:
							nGrenades += amount;
							break;
						case ShopHelpers.ItemType.Medkit:
							nMedkits += amount;
							break;
						case ShopHelpers.ItemType.Battery:
							nBatteries += amount;
							break;
					}
				}
				subPropLevel.AddProperty("backpack_cash", moneySum.cash);
				subPropLevel.AddProperty("backpack_coins", moneySum.coins);
				subPropLevel.AddProperty("backpack_grenades", nGrenades);
				subPropLevel.AddProperty("backpack_medkits", nMedkits);
				subPropLevel.AddProperty("backpack_batteries", nBatteries);
			}
		}

		// Nesting under "level" keeps this data apart from top-level keys such as duration and
		// reason that callers add.
		var collection = new EventPropertyCollection();
		collection.AddSubproperties("level", subPropLevel);
		return collection;
	}

	/// <summary>
	/// Returns the name unchanged when the level has no progress. Survival is tested first, so
	/// "levelDefeat" on a level matching both becomes "levelDefeatSurvival".
	/// </summary>
	static string GenLevelEventName(string eventName, Level level)
	{
		var progress = LevelProgressHelper.GetProgress(level);
		if (!progress)
			return eventName;

		if (LevelProgressHelper.IsSurvival(progress))
			return eventName + "Survival";
		if (LevelProgressHelper.IsTournament(progress))
			return eventName + "Tournament";

		return eventName;
	}
}
