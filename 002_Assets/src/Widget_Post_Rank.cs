/*
 * Draws decoration, and when param is a Params it adds an optional rank icon and the rank number.
 */
using UnityEngine;

using dr;
using ui;
using dr.ui;

public class Widget_Post_Rank : Widget_Post
{
	public ui.Image.InspectorParams2 _Background;
	public InspectorPos _RankIconPos;
	public ui.Number.InspectorParams _RankNumber;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;

	public override void Init(object param, InspectorPos placement, Rect relative, Layer layer)
	{
		base.Init(param, placement, relative, layer);

		if (layer == null || m_widgetRect == null)
			return;

		m_widgetRect.CreateImage(_Background, layer);
		foreach (UI_ImageGroup group in _ImageGroups)
			m_widgetRect.CreateImageGroup(group, layer);
		foreach (ui.StaticText.InspectorParams text in _Texts)
			m_widgetRect.CreateText(text, layer);

		// Any other param type leaves only the background, image groups and texts.
		if (param is Params)
		{
			Params p = param as Params;
			if (p.rankIcon)
				m_widgetRect.CreateImage(p.rankIcon, _RankIconPos, layer);
			// The number is drawn even when there is no icon, and rankNumber stays at -1 if the
			// caller never sets it.
			m_widgetRect.CreateNumber(p.rankNumber, _RankNumber, layer);
		}
	}
	
	public class Params
	{
		public Style_Image rankIcon;
		public int rankNumber = -1;
	}
}
