/*
 * Lays out a post widget's rect and, when _PlayerSceneName is set, loads a player scene whose
 * manipulation area sits inside that rect. Update and destroy calls are passed on to that player.
 * Subclasses call Init first and then draw into m_widgetRect.
 */
using UnityEngine;

using dr;
using ui;

public class Widget_Post : Widget
{
	public string _PlayerSceneName = "";
	public InspectorRect _PlayerRotatingRect;

	PlayerSceneLoader m_player;
	protected RectHelper
		m_widgetRect;

	/// <summary>
	/// Init must have run with a non-null layer, or m_widgetRect is still null.
	/// </summary>
	public override Rect GetRect()
	{
		return m_widgetRect.rect;
	}

	public virtual void Init(object param, InspectorPos placement, Rect relative, Layer layer)
	{
		// Returning here leaves m_widgetRect null, and subclasses check for that before drawing.
		if (layer == null)
			return;

		m_widgetRect = new RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);

		// Create player
		if (_PlayerSceneName.Length > 0)
		{
			m_player = new PlayerSceneLoader();
			m_player.Init(_PlayerSceneName, null);
			m_player.EnableManipulating(UI.CalcRelativeRect(_PlayerRotatingRect, m_widgetRect.rect), layer);
		}
	}

	public override void ManualDestroy()
	{
		if (m_player != null)
		{
			m_player.ManualDestroy();
			m_player = null;
		}
		
		base.ManualDestroy();
	}

	public virtual void SetXY(int x, int y)
	{
		if (m_player != null)
			m_player.SetPlayerPos(new Vector2(-x, 0));
	}
	
	public override void ManualUpdate()
	{
		base.ManualUpdate();
		if (m_player != null)
		{
			m_player.ManualUpdate();
		}
	}
}
