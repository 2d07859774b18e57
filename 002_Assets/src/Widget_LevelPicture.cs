/*
 * Shows a level's main picture and extra images. Ordinary levels also get their name and
 * decorative image groups.
 */
using UnityEngine;

public class Widget_LevelPicture : Widget
{
	public ui.InspectorPos _LevelImage;
	public ui.StaticText.InspectorParams _LevelName;
	public UI_ImageGroup[] _ImageGroups;
	
	ui.RectHelper m_widgetRect;
	
	public void Init(LevelDesc level, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (!level || layer == null)
			return;

		bool dailyChallenge = dr.LevelProgressHelper.IsDailyChallenge(dr.LevelProgressHelper.GetProgress(level));

		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);
		
		if (level._Image)
		{
			m_widgetRect.CreateImage(level._Image, _LevelImage, layer);
		}
		
		if (level._Images != null)
		{
			foreach(var image in level._Images)
			{
				// Entries that are missing or have no image are skipped.
				if (image == null || image._Image == null)
					continue;
				
				m_widgetRect.CreateImage(image, layer);
			}
		}
		
		// Daily challenge levels stop after the pictures and show no name or image groups.
		if (dailyChallenge) return;
		
		_LevelName._Text = level._Name;
		m_widgetRect.CreateText(_LevelName, layer);
		
		foreach (UI_ImageGroup group in _ImageGroups)
		{
			m_widgetRect.CreateImageGroup(group, layer);
		}
	}
}
