/*
 * Builds one day's cell of a daily-bonus strip: background, day label, money amount, optional
 * bonus image, and claimed and current-day markers. The highlighted cell is shifted vertically.
 */
using UnityEngine;

public class Widget_DailyBonus : Widget
{
	public ui.Image.InspectorParams2 _Background;
	public ui.InspectorPos _BonusImagePos;
	public ui.StaticText.InspectorParams _Day;
	public ui.InspectorPos _MoneyPos;
	public ui.Image.InspectorParams2 _GotIcon;
	public ui.Image.InspectorParams2 _CurrentDayIcon;
	public float _CurrentDayShift;

	ui.RectHelper m_widgetRect;

	public void Init(dr.DailyBonus bonus, int dayNumber, int currentDay, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (bonus == null || layer == null)
			return;
		
		// The current day is shifted by _CurrentDayShift. Once currentDay is past 4, cell 4 takes
		// the shift instead; for example, currentDay 6 shifts cell 4.
		if (dayNumber == currentDay
			|| (currentDay > 4 && dayNumber == 4))
		{
			relative.y += _CurrentDayShift;
		}
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		m_widgetRect.CreateImage(_Background, layer);
		
		// dayNumber is zero-based, so day 0 is labelled "Day 1".
		_Day._Text = "Day " + (dayNumber+1);
		m_widgetRect.CreateText(_Day, layer);
		
		m_widgetRect.CreateMoney(new dr.Money(bonus._Money), false, dr.GlobalParams.MoneyStyles.Style.Big, _MoneyPos, layer);
		
		// Every day up to and including the current one gets the claimed icon; only the current
		// day also gets the current-day icon.
		if (dayNumber <= currentDay) m_widgetRect.CreateImage(_GotIcon, layer);
		if (dayNumber == currentDay) m_widgetRect.CreateImage(_CurrentDayIcon, layer);
		
		if (bonus._Image)
		{
			m_widgetRect.CreateImage(bonus._Image, _BonusImagePos, layer);
		}
	}
}
