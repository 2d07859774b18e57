/*
 * Builds a mission card that shows the mission rank. When a task prefab is set, it also spawns
 * three task sub-widgets as children and lays them out inside this card's rect.
 */
using UnityEngine;

public class Widget_Mission : Widget
{
	public ui.StaticText.InspectorParams _MissionNumber;
	public Widget_MissionTask _MissionTaskWidget;
	public ui.InspectorPos _Task1Pos;
	public ui.InspectorPos _Task2Pos;
	public ui.InspectorPos _Task3Pos;
	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;
	
	ui.RectHelper m_widgetRect;
	
	Widget_MissionTask[] m_tasks;
	
	public void Init(dr.MissionState mission, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (layer == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);
		
		if (mission != null)
		{
			_MissionNumber._Text = mission.rank.ToString();
			m_widgetRect.CreateText(_MissionNumber, layer);
		}
		
		if (_MissionTaskWidget && mission != null)
		{
			// There are always three slots; a task whose instantiation fails leaves its entry
			// null.
			m_tasks = new Widget_MissionTask[3];
			
			for (int i = 0; i < 3; ++i)
			{
				Widget_MissionTask task = InstantiateGui<Widget_MissionTask>(_MissionTaskWidget);
				if (!task) continue;
				
				// Each task is placed relative to this widget's rect, so the rect helper must be
				// initialised first.
				task.Init(mission, i, (i == 0 ? _Task1Pos : (i == 1 ? _Task2Pos : _Task3Pos)), m_widgetRect.rect, layer);
				
				m_tasks[i] = task;
			}
			
		}
		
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
