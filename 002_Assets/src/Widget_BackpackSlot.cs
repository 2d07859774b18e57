/*
 * Builds one backpack slot's UI on a layer. A background is chosen by lock state, and an optional
 * item image is added. An unlocked slot then gets its money and touch handlers; a locked slot gets
 * a lock image, unlock cost, rank text and unlock button instead. Init must run before GetRect,
 * because GetRect reads the helper rect that Init creates. On an unlocked slot, a touch counts as
 * a press and fires the touch event only if it both starts and ends inside the background rect.
 */
using UnityEngine;

public class Widget_BackpackSlot : Widget
{
	public ui.Image.InspectorParams2 _Background;
	public ui.Image.InspectorParams2 _BackgroundLocked;
	public ui.Image.InspectorParams2 _LockedImage;
	public ui.InspectorPos _ImagePos;
	public ui.MoneyControl.InspectorParams _Money;
	public ui.TextButton.InspectorParams2 _ButtonUnlock;
	public ui.MoneyControl.InspectorParams _UnlockCost;
	public ui.StaticText.InspectorParams _UnlockRank;

	Rect m_touchRect;
	bool m_onTouch;
	ui.Event m_touchEvent;
	ui.Layer m_layer;

	ui.RectHelper m_widgetRect;
	
	public override Rect GetRect ()
	{
		return m_widgetRect.rect;
	}
	
	public void Init(int slotIndex, bool locked, dr.ui.Style_Image image, dr.Money money, ui.Event touchEvent,
						ui.Event unlockEvent,
						ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		// Returns with nothing built if placement or layer is null. If the slot index has no
		// global slot data, only the background and the item image are built.
		if (placement == null || layer == null)
			return;
		
		m_onTouch = false;
		m_touchEvent = touchEvent;
		m_layer = layer;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init(placement, _Width, _Height, relative);
		
		// The background's rect becomes the touch area. If no background is created, m_touchRect
		// stays zero-sized and never contains a point.
		ui.Image background = m_widgetRect.CreateImage(locked ? _BackgroundLocked : _Background, layer);
		if (background != null)
		{
			m_touchRect = background.rect;	
		}
		
		if (image)
		{
			m_widgetRect.CreateImage(image, _ImagePos, layer);
		}
		
		dr.GlobalParams.BackpackSlot slot = dri.App.globalParams.GetBackpackSlot(slotIndex);
		if (slot == null)
			return;
		
		if (!locked)
		{
			// Create money.
			if (money != null && (money.cash != 0 || money.coins != 0))
			{
				m_widgetRect.CreateMoney(money, false, _Money._Style, _Money._Pos, layer);
			}
			
			// Create touch event.
			ui.EventTransmitter.Params param;

			param = new ui.EventTransmitter.Params();
			
			param.onTouchBeginDelegate += OnTouchBegin;
			param.onTouchMoveDelegate += OnTouchMove;
			param.onTouchEndDelegate += OnTouchEnd;
			param.onTouchAbortDelegate += OnTouchAbort;

			m_layer.CreateEventTransmitter(param);
		}
		else
		{
			m_widgetRect.CreateImage(_LockedImage, layer);
			
			// Flags the cost as unaffordable before the money control is created, so the control
			// is built with that state.
			_UnlockCost._Insufficient = !dri.App.account.money.Enough(new dr.Money(slot._UnlockCost));

			// Any positive cash cost is shown as cash; otherwise the coin cost is shown, even when
			// it is zero.
			if (slot._UnlockCost._Cash > 0)
			{
				_UnlockCost._Type = ui.MoneyControl.InspectorParams.Type.Cash;
				m_widgetRect.CreateMoney(slot._UnlockCost._Cash, _UnlockCost, layer);
			}
			else
			{
				_UnlockCost._Type = ui.MoneyControl.InspectorParams.Type.Coins;
				m_widgetRect.CreateMoney(slot._UnlockCost._Coins, _UnlockCost, layer);
			}
			
			_UnlockRank._Text = "Rank " + slot._UnlockRank;
			m_widgetRect.CreateText(_UnlockRank, layer);
			
			m_widgetRect.CreateButton(_ButtonUnlock, unlockEvent, layer);
		}
	}
	
	bool OnTouchBegin(int x, int y)
	{
		// Claims the touch only when it starts inside the background rect, so touches elsewhere
		// pass on.
		if (!m_touchRect.Contains(new Vector2(x, y)))
			return false;
		
		m_onTouch = true;
		return true;
	}
	
	bool OnTouchMove(int x, int y)
	{
		return m_onTouch;
	}
	
	bool OnTouchEnd(int x, int y)
	{
		if (!m_onTouch)
			return false;

		// Releasing outside the rect still ends the press and consumes the touch, but queues no
		// event.
		if (m_touchEvent != null && m_layer != null
			&& m_touchRect.Contains(new Vector2(x, y)))
		{
			m_layer.AddEvent(m_touchEvent);
		}
		
		m_onTouch = false;
		return true;
	}
	
	bool OnTouchAbort(int x, int y)
	{
		if (!m_onTouch)
			return false;
		
		m_onTouch = false;

		return true;
	}
}
