/*
 * Shows a badge number as a single image picked from the _Numbers styles and placed on the given
 * layer; a setter hides or shows it.
 */
using UnityEngine;
using dr.ui;

public class Widget_Badge : Widget
{
	public Style_Image[] _Numbers;

	ui.RectHelper m_widgetRect;
	ui.Image m_number;

	public override Rect GetRect ()
	{
		return m_widgetRect.rect;
	}
	
	public bool visible
	{
		set
		{
			if (m_number != null)
				m_number.visible = value;
		}
	}
	
	public void Init(int badgeNumber, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (badgeNumber <= 0 || layer == null)
			return;
		
		if (_Numbers == null || _Numbers.Length == 0)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);

		// Badge numbers map to zero-based styles, and numbers past the array reuse the last style.
		// For example, badge 12 with 9 styles shows _Numbers[8].
		int index = badgeNumber - 1;

		ui.Image.InspectorParams2 param = new ui.Image.InspectorParams2();
		param._Image = (index < _Numbers.Length ? _Numbers[index] : _Numbers[_Numbers.Length - 1]);
		param._Position = placement;

		m_number = layer.CreateImage (param);
	}
}
