/*
 * Renders one mission task: background, a done or pending icon, a progress bar, the count still
 * needed, and one to three text lines. The bar's width is the completed fraction. The number of
 * text lines picks the layout: one line goes to the middle slot of the three-line layout, two
 * lines use the two-line positions, and three lines use all three-line positions.
 */
using UnityEngine;

public class Widget_MissionTask : Widget
{
	public ui.Image.InspectorParams2 _Background;
	public ui.Image.InspectorParams2 _Progress;
	public ui.Image.InspectorParams2 _TaskIcon;
	public ui.Image.InspectorParams2 _DoneTaskIcon;
	public ui.Image.InspectorParams2 _CheckTaskIcon;
	public ui.StaticText.InspectorParams _NumberLeft;
	public ui.InspectorPos _TaskTextPos3_1;
	public ui.InspectorPos _TaskTextPos3_2;
	public ui.InspectorPos _TaskTextPos3_3;
	public ui.InspectorPos _TaskTextPos2_1;
	public ui.InspectorPos _TaskTextPos2_2;

	ui.RectHelper m_widgetRect;
	
	public void Init(dr.MissionState mission, int taskIndex, ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		// Returns before building anything if the mission, its definition, the task index or the
		// layer is invalid.
		if (mission == null || !mission.mission || taskIndex < 0 || taskIndex >= mission.taskValues.Length
			|| layer == null)
			return;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);
		
		dr.Mission.Task task = mission.GetTask(taskIndex);
		if (task == null)
			return;
		
		m_widgetRect.CreateImage(_Background, layer);

		float progress = 0;
		if (mission.IsTaskComplete(taskIndex))
		{
			m_widgetRect.CreateImage(_DoneTaskIcon, layer);
			m_widgetRect.CreateImage(_CheckTaskIcon, layer);
			
			progress = 1;
		}
		else
		{
			m_widgetRect.CreateImage(_TaskIcon, layer);
			
			// Progress is done divided by target, clamped to 0..1. For example, 7 of 20 kills
			// gives 0.35; a target of zero or less counts as 0.
			progress = (task._Value > 0 ? 
						(float)mission.taskValues[taskIndex] / (float)task._Value : 0);
			progress = Mathf.Clamp01(progress);
			
			// The count still needed; for example, a target of 20 with 7 done shows 13.
			int toKill = Mathf.RoundToInt(task._Value - (float)mission.taskValues[taskIndex]);
			// A one-grenade task is all-or-nothing, so it shows an empty bar and 1 left.
			if (task._Type == dr.Mission.Task.Type.Kill_OneGrenade)
			{
				progress = 0;
				toKill = 1;
			}
			_NumberLeft._Text = toKill.ToString();
			m_widgetRect.CreateText(_NumberLeft, layer);
		}
		
		// Create progress.
		ui.Image progressImage = m_widgetRect.CreateImage(_Progress, layer);
		if (progressImage != null)
		{
			// The bar keeps its left edge and is cut to progress times its full width; for
			// example, 0.35 of 200 is 70.
			Rect r = progressImage.rect;
			r.width *= progress;
			progressImage.SetRect(r);
		}
		
		// Create text.
		int cursor = Mathf.RoundToInt(task._Value);
		
		System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>(3);

		switch (task._Type)
		{
		case dr.Mission.Task.Type.Kill: strings.Add("KILL " + cursor + " ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); break;
		case dr.Mission.Task.Type.Kill_Fat: strings.Add("KILL " + cursor + " FAT ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); break;
		case dr.Mission.Task.Type.Kill_Weapon: strings.Add("KILL " + cursor + " ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); strings.Add("WITH WEAPON"); break;
		case dr.Mission.Task.Type.Kill_Weapon_Fat: strings.Add("KILL " + cursor + " FAT ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); strings.Add("WITH WEAPON"); break;
		case dr.Mission.Task.Type.Kill_Headshot: strings.Add("DO " + cursor); strings.Add("HEAD SHOT" + ((cursor != 1) ? "S" : string.Empty)); break;
		case dr.Mission.Task.Type.Kill_Grenade: strings.Add("KILL " + cursor + " ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); strings.Add("WITH GRENADE"); break;
		case dr.Mission.Task.Type.Kill_Grenade_Fat: strings.Add("KILL " + cursor + " FAT ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); strings.Add("WITH GRENADE"); break;
		case dr.Mission.Task.Type.Kill_OneGrenade: strings.Add("KILL " + cursor + " ZOMBIE" + ((cursor != 1) ? "S" : string.Empty)); strings.Add("WITH ONE GRENADE"); break;
		case dr.Mission.Task.Type.Run: strings.Add("SURVIVE " + cursor + " M"); break;
		case dr.Mission.Task.Type.CompleteStage: strings.Add("REACH " + cursor + " SAFE PLACE" + ((cursor != 1) ? "S" : string.Empty)); break;
		case dr.Mission.Task.Type.NoHurt: strings.Add("COMPLETE STAGE"); strings.Add("NOT WOUNDED"); break;
		case dr.Mission.Task.Type.CollectFood: strings.Add("COLLECT " + cursor + " FOOD BOX" + ((cursor != 1) ? "ES" : string.Empty)); break;
		case dr.Mission.Task.Type.Use_Grenade: strings.Add("USE " + (cursor != 1 ? cursor + " GRENADES" : "GRENADE")); break;
		case dr.Mission.Task.Type.Use_Medkit: strings.Add("USE " + (cursor != 1 ? cursor + " MEDKITS" : "MEDKIT")); break;
		}
	
		// Adds a further line for tasks that must be done in one run, except one-grenade tasks.
		if (task._InOneStage && task._Type != dr.Mission.Task.Type.Kill_OneGrenade)
			strings.Add("IN ONE RUN");
		
		// A task type not listed above with no in-one-run flag produces no lines, so no text is
		// drawn.
		switch (strings.Count)
		{
		case 1:
			m_widgetRect.CreateText(strings[0], _TaskTextPos3_2, layer);
			break;
			
		case 2:
			m_widgetRect.CreateText(strings[0], _TaskTextPos2_1, layer);
			m_widgetRect.CreateText(strings[1], _TaskTextPos2_2, layer);
			break;
			
		case 3:
			m_widgetRect.CreateText(strings[0], _TaskTextPos3_1, layer);
			m_widgetRect.CreateText(strings[1], _TaskTextPos3_2, layer);
			m_widgetRect.CreateText(strings[2], _TaskTextPos3_3, layer);
			break;
		}
	}
}
