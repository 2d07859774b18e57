/*
 * Lays out a level card: optional icon, optional name, difficulty label, stage image and two
 * description lines. Battery levels also get a battery count over the icon. Designer-set image
 * groups and texts are added last.
 */
using UnityEngine;

public class Widget_Level : Widget
{
	public ui.InspectorPos _LevelIcon;
	public ui.Image.InspectorParams2 _LevelStage;
	public ui.StaticText.InspectorParams _LevelName;
	public ui.InspectorPos _LevelDifficulty;
	public ui.InspectorPos _LevelInfo;
	public ui.InspectorPos _LevelInfo2;
	public ui.StaticText.InspectorParams _BatteryCount;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;
	
	ui.RectHelper m_widgetRect;

	public void Init(LevelDesc level, bool showLevelName, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (!level || layer == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);

		ui.Image levelImage = null;
		if (level._Icon)
		{
			levelImage = m_widgetRect.CreateImage(level._Icon, _LevelIcon, layer);
		}
		
		if (showLevelName)
		{
			_LevelName._Text = level._Name;
			m_widgetRect.CreateText(_LevelName, layer);
		}
		
		string difficulty = string.Empty;
		switch (level._Difficulty)
		{
			// Any difficulty value not listed here leaves the label text empty.
			case dr.Level.Difficulty.Easy: difficulty = "EASY"; break;
			case dr.Level.Difficulty.Normal: difficulty = "NORMAL"; break;
			case dr.Level.Difficulty.Hard: difficulty = "HARD"; break;
			case dr.Level.Difficulty.Nightmare: difficulty = "NIGHTMARE"; break;
			case dr.Level.Difficulty.Impossible: difficulty = "IMPOSSIBLE"; break;
		}
		m_widgetRect.CreateText(difficulty, _LevelDifficulty, layer);
		
		m_widgetRect.CreateImage(_LevelStage, layer);
		
		m_widgetRect.CreateText(level._Description, _LevelInfo, layer);		
		m_widgetRect.CreateText(level._Description2, _LevelInfo2, layer);
		
		// The battery count is anchored to the icon's rect, not the widget rect, so it is only
		// drawn when an icon was created.
		if (levelImage != null && dr.LevelProgressHelper.IsBattery(dr.LevelProgressHelper.GetProgress(level)))
		{
			_BatteryCount._Text = dri.App.account.batteries.ToString();
			layer.CreateText(_BatteryCount, levelImage.rect);
		}
		
		// _ImageGroups and _Texts are looped over without null checks, so both must be assigned
		// arrays.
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
