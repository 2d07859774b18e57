/*
 * Shows a finished level's results. Static decoration is drawn first. Then a Params carrying the
 * level and its run states supplies the level picture, name, distance, kill counts and total cash.
 * Without a usable Params, only the static parts appear.
 */
using UnityEngine;
using System;

using dr;
using ui;
using dr.ui;

public class Widget_Post_LevelResults : Widget_Post
{
	public ui.Image.InspectorParams2 _Background;
	public ui.InspectorPos _LevelImage;
	public float _LevelImageScale;
	public ui.InspectorPos _LevelName;
	public ui.Number.InspectorParams _Distance;
	public ui.Image.InspectorParams2 _CompleteIcon;
	public ui.Number.InspectorParams _ZombieKilled;
	public ui.Number.InspectorParams _HeadShots;
	public ui.Number.InspectorParams _GrenadeKills;
	public ui.InspectorPos _CashEarnTotal;
	public ui.InspectorPos _TotalCash;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;

	public override void Init(object param, InspectorPos placement, Rect relative, Layer layer)
	{
		base.Init(param, placement, relative, layer);

		// A null param stops here, before even the background is drawn.
		if (param == null || layer == null || m_widgetRect == null)
			return;

		m_widgetRect.CreateImage(_Background, layer);
		m_widgetRect.CreateImage(_CompleteIcon, layer);
		foreach (UI_ImageGroup group in _ImageGroups)
			m_widgetRect.CreateImageGroup(group, layer);
		foreach (ui.StaticText.InspectorParams text in _Texts)
			m_widgetRect.CreateText(text, layer);

		// The cast yields null for any other param type, and the next check catches that.
		Params p = param as Params;
		if (param == null || layer == null || m_widgetRect == null || p == null || p.level == null || p.states == null)
			return;

		if (p.level._Image != null)
		{
			ui.Image image = m_widgetRect.CreateImage(p.level._Image, _LevelImage, layer);
			Rect rect = image.rect;
			// Only the size is scaled: x and y stay put, so the image shrinks toward its top-left
			// corner. For example, 200x100 at scale 0.5 becomes 100x50.
			rect.width *= _LevelImageScale;
			rect.height *= _LevelImageScale;
			image.SetRect(rect);
		}
		m_widgetRect.CreateText(p.level._Name, _LevelName, layer);
		m_widgetRect.CreateNumber(p.states.metersRunned, _Distance, layer);
		LevelStates.LevelReward reward = p.states.GetRewards();
		m_widgetRect.CreateNumber(p.states.totalZombieKilled, _ZombieKilled, layer);
		m_widgetRect.CreateNumber(p.states.zombieKilled_Headshot, _HeadShots, layer);
		m_widgetRect.CreateNumber(p.states.zombieKilled_Grenade, _GrenadeKills, layer);

		// Cash is the run's reward total plus the level reward's cash when there is one, e.g. 150
		// + 50 = 200.
		int totalCash = reward.total;
		Reward levelReward = LevelProgressHelper.GetLevelReward(p.level, p.states);
		if (levelReward != null)
			totalCash += levelReward.money.cash;
		
		m_widgetRect.CreateMoney(totalCash, false, MoneyControl.InspectorParams.Type.Cash, GlobalParams.MoneyStyles.Style.Default, _TotalCash, layer);
	}
	
	public class Params
	{
		public LevelDesc level;
		public LevelStates states;
	}
}
