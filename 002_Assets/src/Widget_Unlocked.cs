/*
 * Shows an unlocked item: its icon when one is given, its name, and the prefab image groups, all
 * placed through one RectHelper.
 */
using UnityEngine;
using dr;
using dr.ui;

public class Widget_Unlocked : Widget
{
	////////////////////////////
	// Prefab parameters
	////////////////////////////
	
	public ui.InspectorPos _ItemIconPos = new ui.InspectorPos();
	public ui.InspectorPos _ItemNamePos = new ui.InspectorPos();
	public UI_ImageGroup[] _ImageGroups = null;
	
	////////////////////////////
	// Private data
	////////////////////////////
	
	ui.RectHelper m_widgetRect = null;
	
	////////////////////////////
	// Class functions
	////////////////////////////	
	
	public void Init(Style_Image itemIcon, string itemName, ui.InspectorPos placement, UnityEngine.Rect relative, ui.Layer layer)
	{
		if (layer == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		// The icon is optional; a missing one leaves only the name.
		if (itemIcon)
		{
			m_widgetRect.CreateImage(itemIcon, _ItemIconPos, layer);
		}

		// The name is drawn even when no icon is given.
		m_widgetRect.CreateText(itemName, _ItemNamePos, layer);
		
		// Iterates _ImageGroups directly, so the prefab must assign the array.
		foreach (UI_ImageGroup i in _ImageGroups)
			m_widgetRect.CreateImageGroup(i, layer);

	}
	
}
