/*
 * Reports gameplay, shop and account events to Analytics: each On... method packs game values
 * (product IDs, prices, weapon upgrade state, mission numbers, level results) into a
 * dr.stat.EventPropertyCollection and passes it with an event name to Analytics.SendEvent, or
 * passes null when there is nothing to attach. Event names and property keys come from StringTable
 * getters. Level events share InitLevelEventProperties, which reads the current account and global
 * parameters through AppRoot and nests that data under one subproperty key. Some level events also
 * get a mode suffix from _AddEventSuffix. The class keeps no state between calls, and the two day
 * counters are read from Analytics on each access.
 */
using UnityEngine;
using Game.Track;

public static class DR_STAT
{
	/// <summary>
	/// Read through on every access; nothing is cached here, so each get queries Analytics again.
	/// </summary>
	public static int cumulativeDay { get { return Analytics.ConsecutiveDays(); } }
	public static int totalDays { get { return Analytics.TotalDays(); } }

	#region Event

	/// <summary>
	/// The event name is a table prefix joined with menuName, so each menu gives its own event
	/// name; no properties are attached.
	/// </summary>
	public static void OnMenuEnter(string menuName)
	{
		Analytics.SendEvent(StringTable.GetString138() + menuName, null);
	}

	/// <summary>
	/// Sends the product ID, the quantity and the revenue, in that order, under separate table
	/// keys.
	/// </summary>
	public static void OnProductPurchased(string productID, int quantity, int revenue)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), productID);
		ps.AddProperty(StringTable.GetString141(), quantity);
		ps.AddProperty(StringTable.GetString142(), revenue);

		Analytics.SendEvent(StringTable.GetString143(), ps);
	}
	/// <summary>
	/// The failure event and the receipt-validation failure event below carry the same three keys,
	/// so only the event name tells them apart.
	/// </summary>
	public static void OnProductPurchaseFail(string productID, int errorCode, int revenue)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), productID);
		ps.AddProperty(StringTable.GetString144(), errorCode);
		ps.AddProperty(StringTable.GetString142(), revenue);

		Analytics.SendEvent(StringTable.GetString145(), ps);
	}
	public static void OnProductReceiptValidationFail(string productID, int errorCode, int revenue)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), productID);
		ps.AddProperty(StringTable.GetString144(), errorCode);
		ps.AddProperty(StringTable.GetString142(), revenue);

		Analytics.SendEvent(StringTable.GetString146(), ps);
	}

	/// <summary>
	/// Skips the event when si tests false, so a missing item sends nothing. Both price parts, cash
	/// and coins, are reported under their own keys.
	/// </summary>
	public static void OnBuyShopItem(dr.ShopItemBase si)
	{
		if (!si)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), si.productID);
		ps.AddProperty(StringTable.GetString147(), si.price.cash);
		ps.AddProperty(StringTable.GetString148(), si.price.coins);

		Analytics.SendEvent(StringTable.GetString149(), ps);
	}

	/// <summary>
	/// The in-app price in US cents goes under the key that the purchase events use for revenue, so
	/// shown and bought offers line up with purchases.
	/// </summary>
	public static void OnSpecialOfferShown(dr.ShopItemBase offer)
	{
		if (!offer)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), offer.productID);
		ps.AddProperty(StringTable.GetString147(), offer.price.cash);
		ps.AddProperty(StringTable.GetString148(), offer.price.coins);
		ps.AddProperty(StringTable.GetString142(), offer.inApp_priceInUSDCents);

		Analytics.SendEvent(StringTable.GetString150(), ps);
	}

	/// <summary>
	/// Carries the same four properties as OnSpecialOfferShown and differs from it only in the
	/// event name.
	/// </summary>
	public static void OnSpecialOfferBuy(dr.ShopItemBase offer)
	{
		if (!offer)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), offer.productID);
		ps.AddProperty(StringTable.GetString147(), offer.price.cash);
		ps.AddProperty(StringTable.GetString148(), offer.price.coins);
		ps.AddProperty(StringTable.GetString142(), offer.inApp_priceInUSDCents);

		Analytics.SendEvent(StringTable.GetString151(), ps);
	}

	/// <summary>
	/// coins goes under the same coin key that the shop and upgrade events use for price.coins.
	/// </summary>
	public static void OnChargeEnergy(int coins)
	{
		var ps = new dr.stat.EventPropertyCollection();

		ps.AddProperty(StringTable.GetString148(), coins);

		Analytics.SendEvent(StringTable.GetString152(), ps);
	}

	/// <summary>
	/// Logs the start of an upgrade together with the level being bought and its cost split into
	/// cash and coins.
	/// </summary>
	public static void OnUpgradeWeapon(dr.WeaponState weaponState, dr.WeaponState.ParamType type, dr.Money cost)
	{
		if (!weaponState)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), weaponState.weapon._WeaponID);

		// Only the four listed parameter types are reported; any other value returns before
		// SendEvent, so no event is logged for it.
		switch (type)
		{
			case dr.WeaponState.ParamType.Damage: ps.AddProperty(StringTable.GetString153(), StringTable.GetString154()); break;
			case dr.WeaponState.ParamType.Accuracy: ps.AddProperty(StringTable.GetString153(), StringTable.GetString155()); break;
			case dr.WeaponState.ParamType.Range: ps.AddProperty(StringTable.GetString153(), StringTable.GetString156()); break;
			case dr.WeaponState.ParamType.Clip: ps.AddProperty(StringTable.GetString153(), StringTable.GetString157()); break;
			default: return;
		}
		// Reports the level being bought as the stored count plus one, so upgrades[type] of 2 is
		// sent as 3. (int)type indexes upgrades directly, so every reported enum value must be a
		// valid index of that array.
		ps.AddProperty(StringTable.GetString158(), weaponState.upgrades[(int)type] + 1);

		ps.AddProperty(StringTable.GetString147(), cost.cash);
		ps.AddProperty(StringTable.GetString148(), cost.coins);

		Analytics.SendEvent(StringTable.GetString159(), ps);
	}

	/// <summary>
	/// Logs an upgrade finished early, with the time that was left and the coins spent on it.
	/// </summary>
	public static void OnFinishWeaponUpgrade(dr.WeaponState weaponState, dr.WeaponState.ParamType type, int timeLeft, int coins)
	{
		if (!weaponState)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), weaponState.weapon._WeaponID);

		switch (type)
		{
			case dr.WeaponState.ParamType.Damage: ps.AddProperty(StringTable.GetString153(), StringTable.GetString154()); break;
			case dr.WeaponState.ParamType.Accuracy: ps.AddProperty(StringTable.GetString153(), StringTable.GetString155()); break;
			case dr.WeaponState.ParamType.Range: ps.AddProperty(StringTable.GetString153(), StringTable.GetString156()); break;
			case dr.WeaponState.ParamType.Clip: ps.AddProperty(StringTable.GetString153(), StringTable.GetString157()); break;
			default: return;
		}
		// Unlike OnUpgradeWeapon, no +1 is applied here: the stored count is sent as it is.
		ps.AddProperty(StringTable.GetString158(), weaponState.upgrades[(int)type]);
		// Integer division by 60 truncates, so 150 is sent as 2 and 59 as 0.
		ps.AddProperty(StringTable.GetString160(), timeLeft / 60);

		ps.AddProperty(StringTable.GetString148(), coins);

		Analytics.SendEvent(StringTable.GetString161(), ps);
	}

	public static void OnBackpackSlotUnlock(int slotIndex)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString162(), slotIndex);

		Analytics.SendEvent(StringTable.GetString163(), ps);
	}

	/// <summary>
	/// A null mission sends nothing; otherwise only the mission number and the task number are
	/// attached.
	/// </summary>
	public static void OnMissionTaskComplete(dr.MissionState mission, int taskNumber)
	{
		if (mission == null)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString164(), mission.missionNumber);
		ps.AddProperty(StringTable.GetString165(), taskNumber);

		Analytics.SendEvent(StringTable.GetString166(), ps);
	}

	public static void OnMissionComplete(dr.MissionState mission)
	{
		if (mission == null)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString164(), mission.missionNumber);

		Analytics.SendEvent(StringTable.GetString167(), ps);

	}

	/// <summary>
	/// locationID and by are passed through unchanged as two properties.
	/// </summary>
	public static void OnLocationUnlocked(string locationID, string by)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString168(), locationID);
		ps.AddProperty(StringTable.GetString169(), by);

		Analytics.SendEvent(StringTable.GetString170(), ps);
	}

	public static void OnResetStageProgress()
	{
		Analytics.SendEvent(StringTable.GetString171(), null);
	}

	/// <summary>
	/// Passes null level states and the given inventory, so the payload takes grenade and medkit
	/// counts from that inventory and carries no run statistics. The event name may get a mode
	/// suffix.
	/// </summary>
	public static void OnLevelStart(dr.Level level, dr.Inventory inventory)
	{
		var ps = InitLevelEventProperties(level, null, inventory);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString172(), level), ps);
	}

	/// <summary>
	/// Passes no inventory, so InitLevelEventProperties reads grenade and medkit counts from the
	/// account. duration is added at the top level, beside the nested level data.
	/// </summary>
	public static void OnLevelComplete(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString174(), level), ps);
	}

	public static void OnLevelDefeat(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		// Without level states the reason falls back to the same placeholder string used for a
		// missing level, weapon or suit ID.
		if (lstates != null)
			ps.AddProperty(StringTable.GetString175(), lstates.Player_Death);
		else
			ps.AddProperty(StringTable.GetString175(), StringTable.GetString176());
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString177(), level), ps);
	}

	public static void OnLevelRestart(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString178(), level), ps);
	}

	public static void OnLevelLeave(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString179(), level), ps);
	}

	/// <summary>
	/// Returns unless both level and lstates are present. The level ID, death value and resurrect
	/// count are also added at the top level, in addition to their copies inside the nested level
	/// data.
	/// </summary>
	public static void OnResurrect(dr.Level level, dr.LevelStates lstates, int cost)
	{
		if (level == null || lstates == null)
			return;

		var ps = InitLevelEventProperties(level, lstates);
		ps.AddProperty(StringTable.GetString180(), level._LevelID);
		ps.AddProperty(StringTable.GetString76(), lstates.Player_Death);
		ps.AddProperty(StringTable.GetString181(), lstates.Player_Resurrect);
		ps.AddProperty(StringTable.GetString148(), cost);

		// The event name is picked by first match: tournament, then survival, then a tutorial
		// level type, else the default. Tournament is tested before survival here, the reverse of
		// _AddEventSuffix, so a progress that matches both is classed differently by the two
		// methods.
		var lp = dr.LevelProgressHelper.GetProgress(level);

		if (dr.LevelProgressHelper.IsTournament(lp))
		{
			Analytics.SendEvent(StringTable.GetString182(), ps);
			return;
		}

		if (dr.LevelProgressHelper.IsSurvival(lp))
		{
			Analytics.SendEvent(StringTable.GetString183(), ps);
			return;
		}

		// lp is tested first so that levelType is read only when a progress object is present.
		if (lp && lp.levelType == dr.LevelProgress.LevelType.Tutorial)
		{
			Analytics.SendEvent(StringTable.GetString184(), ps);
			return;
		}

		// The fallback event name uses the same table entry as the resurrect-count key added
		// above.
		Analytics.SendEvent(StringTable.GetString181(), ps);
	}

	/// <summary>
	/// Same payload as OnLevelStart, but the event name gets no mode suffix.
	/// </summary>
	public static void OnDailyChallengeStart(dr.Level level, dr.Inventory inventory)
	{
		var ps = InitLevelEventProperties(level, null, inventory);

		Analytics.SendEvent(StringTable.GetString185(), ps);
	}

	public static void OnDailyChallengeComplete(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(StringTable.GetString186(), ps);
	}

	/// <summary>
	/// Only the coin cost is attached.
	/// </summary>
	public static void OnDaliyChallengeExtraTryBougth(int coins)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString148(), coins);

		Analytics.SendEvent(StringTable.GetString187(), ps);
	}

	/// <summary>
	/// extra is sent as a bool next to the product ID of the reward item; a reward item that tests
	/// false sends nothing.
	/// </summary>
	public static void OnDaliyChallengeReward(dr.ShopItemBase si, bool extra)
	{
		if (!si)
			return;

		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString140(), si.productID);
		ps.AddProperty(StringTable.GetString188(), extra);

		Analytics.SendEvent(StringTable.GetString189(), ps);
	}

	/// <summary>
	/// Follows OnLevelDefeat, including the placeholder reason and the mode suffix on the event
	/// name.
	/// </summary>
	public static void OnDailyChallengeDefeat(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		if (lstates != null)
			ps.AddProperty(StringTable.GetString175(), lstates.Player_Death);
		else
			ps.AddProperty(StringTable.GetString175(), StringTable.GetString176());
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString190(), level), ps);
	}

	/// <summary>
	/// Special and tournament starts send the start payload under fixed event names, with no mode
	/// suffix.
	/// </summary>
	public static void OnSpecialLevelStart(dr.Level level, dr.Inventory inventory)
	{
		var ps = InitLevelEventProperties(level, null, inventory);

		Analytics.SendEvent(StringTable.GetString191(), ps);
	}

	public static void OnTournamentLevelStart(dr.Level level, dr.Inventory inventory)
	{
		var ps = InitLevelEventProperties(level, null, inventory);

		Analytics.SendEvent(StringTable.GetString192(), ps);
	}

	public static void OnSpecialLevelComplete(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(StringTable.GetString193(), ps);
	}

	/// <summary>
	/// Follows OnLevelDefeat, including the placeholder reason and the suffixed event name.
	/// </summary>
	public static void OnSpecialLevelDefeat(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		if (lstates != null)
			ps.AddProperty(StringTable.GetString175(), lstates.Player_Death);
		else
			ps.AddProperty(StringTable.GetString175(), StringTable.GetString176());
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(_AddEventSuffix(StringTable.GetString194(), level), ps);
	}

	public static void OnTutorialStart(dr.Level level, dr.Inventory inventory)
	{
		var ps = InitLevelEventProperties(level, null, inventory);

		Analytics.SendEvent(StringTable.GetString195(), ps);
	}

	/// <summary>
	/// The reason is a fixed table string when the safe place was reached, otherwise the death
	/// value, and the placeholder when no level states are given.
	/// </summary>
	public static void OnTutorialSkip(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);
		if (lstates != null)
		{
			if (lstates.safePlaceReached)
				ps.AddProperty(StringTable.GetString175(), StringTable.GetString196());
			else
				ps.AddProperty(StringTable.GetString175(), lstates.Player_Death);
		}
		else
			ps.AddProperty(StringTable.GetString175(), StringTable.GetString176());
		ps.AddProperty(StringTable.GetString173(), duration);

		Analytics.SendEvent(StringTable.GetString197(), ps);
	}

	/// <summary>
	/// Sends only the shared level payload.
	/// </summary>
	public static void OnTutorialComplete(dr.Level level, dr.LevelStates lstates, float duration)
	{
		var ps = InitLevelEventProperties(level, lstates);

		Analytics.SendEvent(StringTable.GetString198(), ps);
	}

	public static void OnIntroStart()
	{
		Analytics.SendEvent(StringTable.GetString199(), null);
	}

	/// <summary>
	/// frame is attached so that the point where the intro was skipped can be recorded.
	/// </summary>
	public static void OnIntroSkip(int frame)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString200(), frame);

		Analytics.SendEvent(StringTable.GetString201(), ps);
	}

	public static void OnIntroComplete()
	{
		Analytics.SendEvent(StringTable.GetString202(), null);
	}

	public static void OnAdColonyRewardGot(string currencyName, int amount)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString203(), currencyName);
		ps.AddProperty(StringTable.GetString204(), amount);

		Analytics.SendEvent(StringTable.GetString205(), ps);
	}

	/// <summary>
	/// The request type becomes part of the event name, while the dismiss type travels as a
	/// property.
	/// </summary>
	public static void OnPlayHavenDismsiss(string requestType, string dismissType)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString206(), dismissType);

		Analytics.SendEvent(StringTable.GetString207() + requestType, ps);
	}

	public static void OnPlayHavenDisplay(string requestType)
	{
		Analytics.SendEvent(StringTable.GetString208() + requestType, null);
	}

	/// <summary>
	/// Builds a tag from a starting table string plus one table part for each true flag. '_' is
	/// inserted only when the tag is already non-empty, so no leading separator appears. A tag that
	/// is still empty at the end is replaced by the placeholder string.
	/// </summary>
	static string _PromptIDName(bool levels, bool days)
	{
		string postfix = StringTable.GetString78();
		if (levels)
		{
			if (postfix.Length > 0)
				postfix += '_';
			postfix += StringTable.GetString209();
		}
		if (days)
		{
			if (postfix.Length > 0)
				postfix += '_';
			postfix += StringTable.GetString210();
		}
		if (postfix == string.Empty)
			postfix = StringTable.GetString176();

		return postfix;
	}
	/// <summary>
	/// The three rate-us methods attach the prompt number and the tag from _PromptIDName, and
	/// differ only in the event name.
	/// </summary>
	public static void OnRateUs_Rated(int promptNumber, bool levels, bool days)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString211(), promptNumber);
		ps.AddProperty(StringTable.GetString212(), _PromptIDName(levels, days));

		Analytics.SendEvent(StringTable.GetString213(), ps);
	}

	public static void OnRateUs_Later(int promptNumber, bool levels, bool days)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString211(), promptNumber);
		ps.AddProperty(StringTable.GetString212(), _PromptIDName(levels, days));

		Analytics.SendEvent(StringTable.GetString214(), ps);
	}

	public static void OnRateUs_Never(int promptNumber, bool levels, bool days)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString211(), promptNumber);
		ps.AddProperty(StringTable.GetString212(), _PromptIDName(levels, days));

		Analytics.SendEvent(StringTable.GetString215(), ps);
	}

	/// <summary>
	/// Only the friend count is sent.
	/// </summary>
	public static void LogFBFriends(int friendCount)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString217(), friendCount);

		Analytics.SendEvent(StringTable.GetString218(), ps);
	}

	/// <summary>
	/// A null joinCost is reported as 0 cash and 0 coins rather than skipping the event.
	/// </summary>
	public static void OnJoinTournament(string tournamnetID, dr.Money joinCost)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString219(), tournamnetID);
		ps.AddProperty(StringTable.GetString147(), joinCost != null ? joinCost.cash : 0);
		ps.AddProperty(StringTable.GetString148(), joinCost != null ? joinCost.coins : 0);

		Analytics.SendEvent(StringTable.GetString220(), ps);
	}

	/// <summary>
	/// Same null handling as OnJoinTournament; shopItemID is passed through as it is, even when
	/// null.
	/// </summary>
	public static void OnClaimTournamentReward(string tournamnetID, dr.Money money, string shopItemID)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString219(), tournamnetID);
		ps.AddProperty(StringTable.GetString147(), money != null ? money.cash : 0);
		ps.AddProperty(StringTable.GetString148(), money != null ? money.coins : 0);
		ps.AddProperty(StringTable.GetString221(), shopItemID);

		Analytics.SendEvent(StringTable.GetString222(), ps);
	}

	/// <summary>
	/// The three time events carry no properties, only distinct event names.
	/// </summary>
	public static void OnTimeEvent_15()
	{
		Analytics.SendEvent(StringTable.GetString223(), null);
	}

	public static void OnTimeEvent_30()
	{
		Analytics.SendEvent(StringTable.GetString224(), null);
	}

	public static void OnTimeEvent_60()
	{
		Analytics.SendEvent(StringTable.GetString225(), null);
	}

	/// <summary>
	/// m and hm are dereferenced directly, so callers must pass non-null Money. Each value is split
	/// into cash and coins under four separate keys.
	/// </summary>
	public static void OnCHD(string reason, dr.Money m, dr.Money hm)
	{
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddProperty(StringTable.GetString175(), reason);
		ps.AddProperty(StringTable.GetString147(), m.cash);
		ps.AddProperty(StringTable.GetString148(), m.coins);
		ps.AddProperty(StringTable.GetString226(), hm.cash);
		ps.AddProperty(StringTable.GetString227(), hm.coins);

		Analytics.SendEvent(StringTable.GetString228(), ps);
	}

	#endregion

	#region Subproperty

	/// <summary>
	/// Builds the shared level payload: equipped weapon stats, consumables, account mission data
	/// and suit, plus run statistics and backpack totals when lstates is given. The data is nested
	/// under one key in a fresh collection, and callers add top-level keys such as duration to the
	/// returned collection.
	/// </summary>
	static dr.stat.EventPropertyCollection InitLevelEventProperties(dr.Level level, dr.LevelStates lstates,
		dr.Inventory inventory = null)
	{
		// The stats come from the account's weapon state, while the weapon ID comes from the
		// global definition looked up by that state's uid.
		var weapon = AppRoot.CurrentAccount().equippedWeapon;
		var weaponData = weapon != null ? AppRoot.GlobalParameters().GetWeaponByUID(weapon.uid) : null;
		// Each stat becomes -1 when no weapon is equipped, so an unarmed run cannot be mistaken
		// for real zero stats.
		int wdmg = weapon != null ? weapon.damage : -1, wacc = weapon != null ? weapon.accuracy : -1,
			wrange = weapon != null ? weapon.range : -1, wclip = weapon != null ? weapon.clip : -1;

		var levelObjectProps = new dr.stat.EventPropertyCollection();
		// A level that tests false is reported with the placeholder ID, not skipped.
		levelObjectProps.AddProperty(StringTable.GetString180(), level ? level._LevelID : StringTable.GetString176());
		levelObjectProps.AddProperty(StringTable.GetString232(), weaponData ? weaponData._WeaponID : StringTable.GetString176());
		levelObjectProps.AddProperty(StringTable.GetString233(), wdmg);
		levelObjectProps.AddProperty(StringTable.GetString234(), wacc);
		levelObjectProps.AddProperty(StringTable.GetString235(), wrange);
		levelObjectProps.AddProperty(StringTable.GetString236(), wclip);
		// ToString on the first term makes the whole chain string concatenation; without it, int +
		// '_' would add the char's code as a number. Stats 5, 3, 2 and 4 give "5_3_2_4", and no
		// weapon gives "-1_-1_-1_-1".
		levelObjectProps.AddProperty(StringTable.GetString237(), wdmg.ToString() + '_' + wacc + '_' + wrange + '_' + wclip);
		// Start events supply an inventory, which gives the counts. Otherwise they come from the
		// account, with -1 grenades when none are equipped.
		if (inventory)
		{
			levelObjectProps.AddProperty(StringTable.GetString238(), inventory.grenades);
			levelObjectProps.AddProperty(StringTable.GetString239(), inventory.firstAidKit);
		}
		else
		{
			levelObjectProps.AddProperty(StringTable.GetString238(), AppRoot.CurrentAccount().equippedGrenade != null ? AppRoot.CurrentAccount().equippedGrenade.count : -1);
			levelObjectProps.AddProperty(StringTable.GetString239(), AppRoot.CurrentAccount().firstAidKit);
		}
		// Batteries always come from the account, whether or not an inventory was given.
		levelObjectProps.AddProperty(StringTable.GetString240(), AppRoot.CurrentAccount().batteries);

		// The account's mission is read without a null check, so it must exist whenever a level
		// event fires.
		levelObjectProps.AddProperty(StringTable.GetString164(), AppRoot.CurrentAccount().mission.missionNumber);
		levelObjectProps.AddProperty(StringTable.GetString241(), AppRoot.CurrentAccount().mission.rank);
		var suit = AppRoot.GlobalParameters().GetSuitByUID(AppRoot.CurrentAccount().equippedSuit);
		// A suit UID that finds no definition is reported as the placeholder.
		levelObjectProps.AddProperty(StringTable.GetString242(), suit ? suit._SuitID : StringTable.GetString176());

		// Run statistics are added only when lstates is given, so start payloads hold equipment
		// and account data only.
		if (lstates != null)
		{
			levelObjectProps.AddProperty(StringTable.GetString243(), lstates.Player_Dead);
			levelObjectProps.AddProperty(StringTable.GetString76(), lstates.Player_Death);
			levelObjectProps.AddProperty(StringTable.GetString244(), lstates.safePlaceReached);
			levelObjectProps.AddProperty(StringTable.GetString245(), lstates.usedGrenadeCount);
			levelObjectProps.AddProperty(StringTable.GetString246(), lstates.usedMedkitCount);
			levelObjectProps.AddProperty(StringTable.GetString247(), lstates.Player_Resurrect);
			levelObjectProps.AddProperty(StringTable.GetString248(), lstates.metersRunned);
			levelObjectProps.AddProperty(StringTable.GetString249(), lstates.maxExplodedZombies);
			levelObjectProps.AddProperty(StringTable.GetString250(), lstates.zombieKilled_Weapon);
			levelObjectProps.AddProperty(StringTable.GetString251(), lstates.zombieKilled_Headshot);
			levelObjectProps.AddProperty(StringTable.GetString252(), lstates.zombieKilled_Grenade);
			levelObjectProps.AddProperty(StringTable.GetString253(), lstates.fatZombieKilled_Weapon);
			levelObjectProps.AddProperty(StringTable.GetString254(), lstates.fatZombieKilled_Headshot);
			levelObjectProps.AddProperty(StringTable.GetString255(), lstates.fatZombieKilled_Grenade);
			levelObjectProps.AddProperty(StringTable.GetString256(), lstates.totalZombieKilled);
			levelObjectProps.AddProperty(StringTable.GetString257(), lstates.cashPickedCount);
			levelObjectProps.AddProperty(StringTable.GetString258(), lstates.randomBoxPicked);

			// The reward breakdown comes from lstates.GetRewards(): kill, headshot, grenade and
			// cash rewards plus their total.
			var lReward = lstates.GetRewards();
			levelObjectProps.AddProperty(StringTable.GetString259(), lReward.zombieKilled);
			levelObjectProps.AddProperty(StringTable.GetString260(), lReward.zombieKilled_Headshot);
			levelObjectProps.AddProperty(StringTable.GetString261(), lReward.zombieKilled_Grenade);
			levelObjectProps.AddProperty(StringTable.GetString262(), lReward.cashPicked);
			levelObjectProps.AddProperty(StringTable.GetString263(), lReward.total);

			var items = lstates.randomItems;
			// A null randomItems array leaves all five backpack keys out, while an empty array
			// sends them as zeros.
			if (items != null)
			{
				var moneySum = new dr.Money(0, 0);
				int nGrenades = 0, nMedkits = 0, nBatteries = 0; // grenades

				foreach (var item in items)
				{
					// Entries that test false are skipped, so they add neither money nor counts.
					if (!item)
						continue;

					moneySum += item.money;

					// Only the first entry (index 0) of each item is classified and counted. Other
					// types add nothing to the three counts, but their money is still summed
					// above.
					var amount = item.GetItemAmount(0);
					switch (dr.ShopHelpers.GetType(item.GetItemUID(0)))
					{
						case dr.ShopHelpers.ItemType.Grenade: nGrenades += amount; break;
						case dr.ShopHelpers.ItemType.Medkit: nMedkits += amount; break;
						case dr.ShopHelpers.ItemType.Battery: nBatteries += amount; break;
					}
				}

				levelObjectProps.AddProperty(StringTable.GetString264(), moneySum.cash);
				levelObjectProps.AddProperty(StringTable.GetString265(), moneySum.coins);
				levelObjectProps.AddProperty(StringTable.GetString266(), nGrenades);
				levelObjectProps.AddProperty(StringTable.GetString267(), nMedkits);
				levelObjectProps.AddProperty(StringTable.GetString268(), nBatteries);
			}
		}

		// Wrapping the data under one subproperty keeps the level data apart from top-level keys
		// such as duration and reason.
		var ps = new dr.stat.EventPropertyCollection();
		ps.AddSubproperties(StringTable.GetString269(), levelObjectProps);
		return ps;
	}

	#endregion

	/// <summary>
	/// Returns the name unchanged when the level has no progress. Survival is tested before
	/// tournament, so a progress matching both gets the survival suffix.
	/// </summary>
	static string _AddEventSuffix(string eventName, dr.Level level)
	{
		var lp = dr.LevelProgressHelper.GetProgress(level);
		if (!lp)
			return eventName;

		if (dr.LevelProgressHelper.IsSurvival(lp))
			return eventName + StringTable.GetString270();

		if (dr.LevelProgressHelper.IsTournament(lp))
			return eventName + StringTable.GetString271();

		return eventName;
	}
}
