/*
 * Shows a mission-complete banner with a background, a new-rank label and decorative image groups.
 */
using UnityEngine;

public class Widget_MissionComplete : Widget
{
	public ui.Image.InspectorParams2 _Background;
	public ui.StaticText.InspectorParams _MissionNumber;
	public UI_ImageGroup[] _ImageGroups;
	
	ui.RectHelper m_widgetRect;
	
	public void Init(dr.MissionState mission, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (mission == null || layer == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);
		
		m_widgetRect.CreateImage(_Background, layer);
		// missionNumber is zero-based here, so mission 2 reads "New rank 3".
		_MissionNumber._Text = "New rank " + (mission.missionNumber + 1);
		m_widgetRect.CreateText(_MissionNumber, layer);
		
		foreach (UI_ImageGroup group in _ImageGroups)
		{
			m_widgetRect.CreateImageGroup(group, layer);
		}
	}
}
