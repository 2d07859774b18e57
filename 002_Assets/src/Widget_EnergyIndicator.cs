/*
 * Draws the account's energy as a row of ten cells plus a regen countdown. Each cell has stacked
 * empty, filled and low-energy images, and only one of them is shown. ManualUpdate must be called
 * each frame and works in one of three modes: plain tracking of the account value, a count-up
 * charging animation, or a blink that alternates an old and the current value. In plain mode, a
 * drop of exactly one point spawns a spend effect and plays a sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class Widget_EnergyIndicator : Widget
{
	const int CELL_COUNT = 10;

	public ui.Image.InspectorParams2 _Background;
	public DRStyle_Image _EnergyCell_Empty;
	public DRStyle_Image _EnergyCell_Filled;
	public DRStyle_Image _EnergyCell_RunOut;
	public ui.InspectorPos _FirstCellPos;
	public int _CellStep;
	public ui.StaticText.InspectorParams _EneryChargeTimer;
	public ui.Image_Animated.InspectorParams _SpendEnergyEffect;
	public AudioClip _SpendEnergySound;
	public AudioClip _ChargingSound;
	public AudioClip _ChargingSoundShort;
	public float _ChargingSpeed;
	
	List<ui.Image> m_emptyCells;
	List<ui.Image> m_filledCells;
	List<ui.Image> m_runOutCells;

	ui.Image_Animated m_spendEffect;

	int m_currentEnergy;
	
	bool m_charging;
	
	bool m_chargingBlink;
	int m_blinkEnergy;

	float m_chargingTime;
	
	bool m_dontShowSpendEnergyEffect;
	
	ui.StaticText m_energyChargeTimer;

	ui.Layer m_layer;
	
	ui.RectHelper m_widgetRect;
	
	public bool spendEffectShown
	{
		get
		{
			// m_spendEffect is assigned in ManualUpdate and never reset in this class, so once an
			// effect exists, later drops spawn no new one.
			return (m_spendEffect == null || m_spendEffect.complete);	
		}
	}
	
	public bool chargingAnimationShown
	{
		get
		{
			// Compares the displayed count with the uncapped account energy, while plain and
			// charging modes cap the displayed count at CELL_COUNT.
			return m_currentEnergy == dri.App.account.energy;
		}
	}

	public bool chargingBlinkShown
	{
		get
		{
			return !m_chargingBlink;
		}
	}

	public void ShowChargeAnimation()
	{
		// Restarts the count-up from zero; ManualUpdate then advances it by _ChargingSpeed cells
		// per second.
		m_chargingTime = 0;
		m_currentEnergy = 0;
		m_charging = true;
		
		ui.UI.PlaySound(_ChargingSound);
	}
	
	public void ShowBlinkChargeAnimation(int oldEnergy)
	{
		// Returns when energy has not changed, so no blink or sound plays.
		if (oldEnergy == dri.App.account.energy)
			return;
		
		m_chargingTime = 0;
		m_blinkEnergy = oldEnergy;
		m_chargingBlink = true;
		
		ui.UI.PlaySound(_ChargingSoundShort);
	}
	
	public void DontShowSpendEnergyEffect()
	{
		m_dontShowSpendEnergyEffect = true;
	}

	public void Init(ui.InspectorPos placement, Rect relative, ui.Layer layer)
	{
		if (layer == null)
			return;

		m_layer = layer;
		
		// -1 differs from any non-negative count, so the ManualUpdate call at the end of Init
		// redraws the cells.
		m_currentEnergy = -1;
		m_dontShowSpendEnergyEffect = false;
		
		m_widgetRect = new ui.RectHelper();
		m_widgetRect.Init (placement, _Width, _Height, relative);
		
		m_widgetRect.CreateImage(_Background, layer);

		m_emptyCells = new List<ui.Image>(CELL_COUNT);
		m_filledCells = new List<ui.Image>(CELL_COUNT);
		// Only the first three cells get a low-energy image, matching the energyToShow <= 3 rule
		// in ManualUpdate.
		m_runOutCells = new List<ui.Image>(3);

		for (int i = 0; i < CELL_COUNT; ++i)
		{
			// Cloning leaves the shared _FirstCellPos unchanged while each cell is offset by i
			// steps.
			ui.InspectorPos pos = _FirstCellPos.Clone();
			pos._X += _CellStep * i;
			
			ui.Image image = m_widgetRect.CreateImage((dr.ui.Style_Image)_EnergyCell_Empty, pos, layer);
			if (image != null) m_emptyCells.Add(image);
			
			image = m_widgetRect.CreateImage((dr.ui.Style_Image)_EnergyCell_Filled, pos, layer);
			if (image != null) m_filledCells.Add(image);
			
			if (i < 3)
			{
				image = m_widgetRect.CreateImage((dr.ui.Style_Image)_EnergyCell_RunOut, pos, layer);
				if (image != null) m_runOutCells.Add(image);
			}
		}
		
		m_energyChargeTimer = m_widgetRect.CreateText(_EneryChargeTimer, layer);
		
		ManualUpdate();
	}

	public override void ManualUpdate ()
	{
		// Update spend energy effect.
		if (m_spendEffect != null)
		{
			m_spendEffect.ManualUpdate(dri.App.realDeltaTime);
		}
		
		// Update timer.
		if (m_energyChargeTimer != null)
		{
			if (dri.App.account.fullEnergy)
			{
				m_energyChargeTimer.visible = false;
			}
			else
			{
				m_energyChargeTimer.visible = true;
				System.TimeSpan ts = dri.App.account.regenEnergyTimer;
				// Shows only the minutes and seconds parts of the timer; for example, 1:05:07
				// displays as 05:07.
				m_energyChargeTimer.SetText(string.Format("{0:d2}:{1:d2}", ts.Minutes, ts.Seconds));
			}
		}

		int energyToShow = Mathf.Min(dri.App.account.energy, CELL_COUNT);

		if (!m_charging && !m_chargingBlink)
		{
			if (m_currentEnergy == energyToShow)
				return;
			
			// Only an exact one-point drop triggers the effect; larger drops or any gain just
			// redraw the cells.
			if (!m_dontShowSpendEnergyEffect
				&& m_currentEnergy - energyToShow == 1
				&& m_spendEffect == null)
			{
				// This is normal 1 point decrease. Show spend effect.
				_SpendEnergyEffect._Position._X += _CellStep * energyToShow; 
				// The effect is placed on the cell just emptied, but the offset is added into the
				// serialized params themselves. For example, going from 5 to 4 energy shifts it by
				// 4 steps.
				m_spendEffect = m_layer.CreateAnimatedImage(_SpendEnergyEffect, m_widgetRect.rect);
				
				ui.UI.PlaySound(_SpendEnergySound);
			}
			
			m_currentEnergy = energyToShow;
		}
		else if (m_charging)
		{
			m_chargingTime += dri.App.realDeltaTime;
			
			// For example, speed 5 after 0.9 s gives 4 cells. Once the count passes the target, it
			// is clamped to the target and charging stops.
			int calcCurrentEnergy = Mathf.FloorToInt(m_chargingTime * _ChargingSpeed);
			if (calcCurrentEnergy > energyToShow)
			{
				calcCurrentEnergy = energyToShow;
				m_charging = false;
			}
			
			if (calcCurrentEnergy == m_currentEnergy)
				return;
			
			m_currentEnergy = calcCurrentEnergy;
		}
		else
		{
			m_chargingTime += dri.App.realDeltaTime;
			
			// The blink lasts as long as the short charging clip, or two seconds if there is no
			// clip.
			if ((_ChargingSoundShort != null && m_chargingTime > _ChargingSoundShort.length)
					|| (_ChargingSoundShort == null && m_chargingTime > 2))
			{
				m_chargingBlink = false;
				m_currentEnergy = dri.App.account.energy;
			}
			else
			{
				// Switches every 1/8 s: even steps show the old value and odd steps show the
				// current one.
				int calcCurrentEnergy = Mathf.FloorToInt(m_chargingTime*8);
				m_currentEnergy = ((calcCurrentEnergy%2) == 0 ? m_blinkEnergy : dri.App.account.energy);
			}
		}
		
		// Cells below the count are lit; at three or less energy they use the low-energy image
		// instead of the filled one.
		for (int i = 0; i < m_currentEnergy; ++i)
		{
			if (i < m_runOutCells.Count)
				m_runOutCells[i].visible = (energyToShow <= 3);
			
			if (i < m_filledCells.Count)
				m_filledCells[i].visible = (energyToShow > 3);
			
			if (i < m_emptyCells.Count)
				m_emptyCells[i].visible = false;
		}

		for (int i = m_currentEnergy; i < CELL_COUNT; ++i)
		{
			if (i < m_runOutCells.Count)
				m_runOutCells[i].visible = false;
			
			if (i < m_filledCells.Count)
				m_filledCells[i].visible = false;
			
			if (i < m_emptyCells.Count)
				m_emptyCells[i].visible = true;
		}
	}
}
