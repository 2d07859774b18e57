/*
 * Fills a post-run stats panel for a level: scaled level image, completion icon, distance, kill
 * counts each paired with the cash they earned, total cash, and a double-reward icon. The counts
 * come from the LevelStates passed in, and the per-kill cash from its GetRewards result. The total
 * adds any mission reward cash to the reward total.
 */
using UnityEngine;

public class Widget_LevelStat : Widget
{
	public ui.InspectorPos _LevelImage;
	public float _LevelImageScale;
	public ui.Number.InspectorParams _Distance;
	public ui.Image.InspectorParams2 _CompleteIcon;
	public ui.Image.InspectorParams2 _DoubleRewardIcon;
	public ui.Number.InspectorParams _ZombieKilled;
	public ui.InspectorPos _ZombieCash;
	public ui.Number.InspectorParams _HeadShots;
	public ui.InspectorPos _HeadShotsCash;
	public ui.Number.InspectorParams _GrenadeKills;
	public ui.InspectorPos _GrenadeCash;
	public ui.Number.InspectorParams _CashEarn;
	public ui.InspectorPos _CashEarnTotal;
	public ui.MoneyControl.InspectorParams _TotalCash;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;
	
	ui.RectHelper m_widgetRect;

	public void Init(LevelDesc level, dr.LevelStates states, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (!level || layer == null || states == null)
			return;

		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		if (level._Image)
		{
			ui.Image image = m_widgetRect.CreateImage(level._Image, _LevelImage, layer);
			
			// Scale.
			Rect r = image.rect;
			// The rect is scaled from its corner, which stays in place. For example, scale 0.5
			// turns a 200x100 image into 100x50.
			r.width *= _LevelImageScale;
			r.height *= _LevelImageScale;
			image.SetRect(r);
		}
		
		if (states.safePlaceReached)
		{
			// Show complete stage icon.
			m_widgetRect.CreateImage(_CompleteIcon, layer);
		}
		
		m_widgetRect.CreateNumber(states.metersRunned, _Distance, layer);
		
		dr.LevelStates.LevelReward award = states.GetRewards();

		m_widgetRect.CreateNumber(states.totalZombieKilled, _ZombieKilled, layer);
		m_widgetRect.CreateMoney(award.zombieKilled, false, ui.MoneyControl.InspectorParams.Type.Cash, dr.GlobalParams.MoneyStyles.Style.Default, _ZombieCash, layer);
		
		m_widgetRect.CreateNumber(states.zombieKilled_Headshot, _HeadShots, layer);
		m_widgetRect.CreateMoney(award.zombieKilled_Headshot, false, ui.MoneyControl.InspectorParams.Type.Cash, dr.GlobalParams.MoneyStyles.Style.Default, _HeadShotsCash, layer);

		m_widgetRect.CreateNumber(states.zombieKilled_Grenade, _GrenadeKills, layer);
		m_widgetRect.CreateMoney(award.zombieKilled_Grenade, false, ui.MoneyControl.InspectorParams.Type.Cash, dr.GlobalParams.MoneyStyles.Style.Default, _GrenadeCash, layer);

		// Starts from the reward total and adds only the cash part of a mission reward. For
		// example, 120 plus a 50-cash reward shows 170.
		int rewardedCash = award.total;

		// Add mission reward.
		dr.Reward badge = dr.LevelProgressHelper.GetLevelReward(level, states);
		if (badge != null)
		{
			rewardedCash += badge.money.cash;
		}

		m_widgetRect.CreateMoney(rewardedCash, _TotalCash, layer);
		
		// See if player earned double reward.
		if (dri.App.account.GetLevelRewardMultiplier() == 2)
		{
			m_widgetRect.CreateImage(_DoubleRewardIcon, layer);
		}
		
		// Both arrays are looped over without null checks, so they must be assigned.
		foreach (UI_ImageGroup group in _ImageGroups)
		{
			m_widgetRect.CreateImageGroup(group, layer);
		}
		
		foreach (ui.StaticText.InspectorParams param in _Texts)
		{
			m_widgetRect.CreateText(param, layer);
		}
	}
}
