/*
 * Draws a survival level's result: decoration, the level picture, then a score icon and value
 * picked by the level type, then a bronze, silver or gold cup for that score. The score comes from
 * the current run's states when they are given. Otherwise it comes from the stored score for the
 * level.
 */
using UnityEngine;

using dr;
using ui;
using dr.ui;

public class Widget_Post_SurvivalResults : Widget_Post
{
	public ui.Image.InspectorParams2 _Background;
	public ui.InspectorPos _LevelImage;
	public float _LevelImageScale;
	public ui.Image.InspectorParams2 _SurvivialDistanceIcon;
	public ui.Number.InspectorParams _SurvivialDistanceValue;
	public ui.Image.InspectorParams2 _SurvivialKillIcon;
	public ui.Number.InspectorParams _SurvivialKillValue;
	public ui.Image.InspectorParams2 _SurvivialCollectIcon;
	public ui.Number.InspectorParams _SurvivialCollectValue;
	public ui.Image.InspectorParams2 _SurvivialCashIcon;
	public ui.MoneyControl.InspectorParams _SurvivialCashValue;
	public DRStyle_Image _BronzeCupImage;
	public DRStyle_Image _SilverCupImage;
	public DRStyle_Image _GoldCupImage;
	public InspectorPos _CupPos;
	public UI_ImageGroup[] _ImageGroups;

	public override void Init(object param, InspectorPos placement, Rect relative, Layer layer)
	{
		base.Init(param, placement, relative, layer);
		
		// A null param returns before anything is drawn. A Params without a level still gets the
		// background and image groups.
		if (param == null || layer == null || m_widgetRect == null)
			return;

		m_widgetRect.CreateImage(_Background, layer);
		foreach (UI_ImageGroup group in _ImageGroups)
			m_widgetRect.CreateImageGroup(group, layer);
		
		Params p = param as Params;
		if (p == null || p.level == null)
			return;
		
		if (p.level._Image != null)
		{
			ui.Image image = m_widgetRect.CreateImage(p.level._Image, _LevelImage, layer);
			Rect rect = image.rect;
			// This is the same corner-anchored scaling as in the level results widget: the size
			// changes and the position stays.
			rect.width *= _LevelImageScale;
			rect.height *= _LevelImageScale;
			image.SetRect(rect);
		}
		
		dr.LevelProgress progress = LevelProgressHelper.GetProgress(p.level);
		// Without level progress there is no level type or cup, so drawing stops after the
		// picture.
		if (progress == null)
			return;
		
		// When lstates is null there is no fresh run, so the saved score for this level ID is
		// shown instead.
		int value = p.lstates != null ? LevelProgressHelper.GetSurvivalValue(progress, p.lstates) : App.scores.GetLevelScore(p.level._LevelID);
		// A negative score leaves out both the score row and the cup.
		if (value < 0)
			return;
		
		switch (progress.levelType)
		{
			case LevelProgress.LevelType.Distance_Survival:
				m_widgetRect.CreateImage(_SurvivialDistanceIcon, layer);
				m_widgetRect.CreateNumber(value, _SurvivialDistanceValue, layer);
				break;
			// Both survival types share the distance icon and the same number style.
			case LevelProgress.LevelType.NoWeapon_Survival:
				m_widgetRect.CreateImage(_SurvivialDistanceIcon, layer);
				m_widgetRect.CreateNumber(value, _SurvivialDistanceValue, layer);
			break;
			
		case LevelProgress.LevelType.Kill_Survival:
			m_widgetRect.CreateImage(_SurvivialKillIcon, layer);
			m_widgetRect.CreateNumber(value, _SurvivialKillValue, layer);
			break;
			
		case LevelProgress.LevelType.Collect_Survival:
			m_widgetRect.CreateImage(_SurvivialCollectIcon, layer);
			m_widgetRect.CreateNumber(value, _SurvivialCollectValue, layer);
			break;
			
		case LevelProgress.LevelType.Cash_Survival:
			m_widgetRect.CreateImage(_SurvivialCashIcon, layer);
			// Cash survival shows the score through a money control instead of a plain number.
			m_widgetRect.CreateMoney(value, _SurvivialCashValue, layer);
			break;
		}
		
		// Cup 0 is bronze, 1 is silver and 2 is gold. Any other result draws no cup.
		int cup = LevelProgressHelper.GetCupNumber(progress, value);
		switch (cup)
		{
		case 0: m_widgetRect.CreateImage(_BronzeCupImage, _CupPos, layer); break;
		case 1: m_widgetRect.CreateImage(_SilverCupImage, _CupPos, layer); break;
		case 2: m_widgetRect.CreateImage(_GoldCupImage, _CupPos, layer); break;
		}
	}
	
	public class Params
	{
		public LevelDesc level;
		public LevelStates lstates;
	}
}
