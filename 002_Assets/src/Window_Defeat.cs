/*
 * Shows the defeat window for a level: map and restart buttons, energy widgets, level statistics,
 * an optional resurrect widget, and an animated level progress bar. ManualUpdate fills the bar
 * from zero up to the level's progress value, over a time proportional to that value. It drains
 * the bar back to zero once the resurrect timer runs out or a restart is requested. Time stops
 * while a dialog is open. A restart spends energy in OnEvent, then waits in ManualUpdate for the
 * drain and the energy spend effect before it saves and queues do_defeatRestart.
 */
using UnityEngine;
using dr;
using ui;
using Multiplayer = dr.Multiplayer;
using LevelProgressHelper = dr.LevelProgressHelper;
using LevelStates = dr.LevelStates;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_Defeat : Window
{
	[Header("Scene Params")]
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonMap;
	public TextButton.InspectorParams2 _ButtonRestart;
	public Widget_LevelStat _LevelStatWidget;
	public InspectorPos _LevelStatPos;
	public Widget_Resurrect _ResurrectWidget;
	public InspectorPos _ResurrectPos;
	public ShopItem _Adrenaline;
	public Progress.InspectorParams _Progress;
	public float _ProgressAnimationTime;
	public float _ProgressAnimationRollbackTime;
	public Widget_EnergyIndicator _EnergyIndicatorWidget;
	public InspectorPos _EnergyIndicatorPos;
	public TextButton.InspectorParams2 _ChargeEnergyButton;
	public Image.InspectorParams2 _UnlimitedEnergy;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	public AudioClip _Sound;

	Progress m_progress;
	/// <summary>
	/// Target fill of the bar, taken from the level's progress.
	/// </summary>
	float m_progressValue;
	float m_progressAnimationTime;
	/// <summary>
	/// While filling this is the elapsed time; while draining it is the time left.
	/// </summary>
	float m_progressTime;
	/// <summary>
	/// When true the bar drains toward zero instead of filling.
	/// </summary>
	bool m_rollbackProgress;

	Layer m_layer;
	bool m_restart;

	Widget_Resurrect m_resurrectWidget;
	Widget_EnergyIndicator m_energyIndicator;

	public int countDownTimer
	{
		// Returns 0 when no resurrect widget was created.
		get { return m_resurrectWidget ? m_resurrectWidget.countDownTimer : 0; }
	}

	public override void CloseWindow()
	{
		m_layer.FireEvent(new Event("do_defeatGoMap"));
	}

	public void Init(LevelDesc level, LevelStates lstates, bool animated, int countDownTime, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null) return;

		m_restart = false;

		InitWindow(createLayer, destroyLayer);

		m_layer = createLayer("window_defeat", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null) return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		CreateCloseButton(_ButtonMap, m_layer);
		CreateButton(_ButtonRestart, new Event("restart_defeatWindow"), m_layer);

		m_rollbackProgress = false;

		m_progressValue = LevelProgressHelper.GetLevelProgress(LevelProgressHelper.GetProgress(level), lstates);
		// Example: _ProgressAnimationTime 2 and progress 0.5 give a 1 s fill. Zero or negative
		// results become 1 s, so the divisions in ManualUpdate never divide by zero.
		m_progressAnimationTime = _ProgressAnimationTime * m_progressValue;
		if (m_progressAnimationTime <= 0f) m_progressAnimationTime = 1f;
		m_progressTime = 0f;

		m_progress = CreateProgress(_Progress, m_layer);
		if (m_progress != null) m_progress.value = 0f;

		if (dri.App.account.unlimitedEnergy)
		{
			CreateImage(_UnlimitedEnergy, m_layer);
		}
		else
		{
			CreateButton(_ChargeEnergyButton, new Event("chargeEnergy_defeatWindow"), m_layer);
			m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget);
			if (m_energyIndicator)
				m_energyIndicator.Init(_EnergyIndicatorPos, m_windowRect, m_layer);
		}

		if (_LevelStatWidget && level)
		{
			Widget_LevelStat w = InstantiateGui<Widget_LevelStat>(_LevelStatWidget);
			if (w)
				w.Init(level, App.LStates, _LevelStatPos, m_windowRect, m_layer);
		}

		if (_ResurrectWidget && level && lstates != null)
		{
			if (_Adrenaline)
			{
				// Writes the current resurrect cost into the assigned item's coin price before the
				// widget is given that item.
				_Adrenaline._Price._Coins = dri.App.account.CalcResurrectCost(App.LStates.Player_Resurrect).coins;
			}
			m_resurrectWidget = InstantiateGui<Widget_Resurrect>(_ResurrectWidget);
			if(m_resurrectWidget)
				m_resurrectWidget.Init(_Adrenaline, Mathf.Min(lstates.randomBoxPicked, dri.App.account.backpackSlotCount), countDownTime, _ResurrectPos, m_windowRect, m_layer);
		}

		Sound.PlaySound(_Sound);

		if (!animated)
		{
			// When not animated and the resurrect timer has already run out, the window starts in
			// drain mode with zero time left, so the bar shows empty. Otherwise it jumps straight
			// to full.
			if (m_resurrectWidget && m_resurrectWidget.resurrectTimerComplete)
			{
				m_rollbackProgress = true;
			}
			else
			{
				m_progressTime = m_progressAnimationTime;
				if (m_progress != null)
					m_progress.value = m_progressValue;
			}
		}
	}

	public override void ManualDestroy()
	{
		if (m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}
		base.ManualDestroy();
	}

	public override void OnEvent(Event e)
	{
		switch (e.name)
		{
			case "no_enough_money":
				CreateNoEnoughCoinsDialog();
				break;
			case "restart_defeatWindow":
				// Energy is spent only without unlimited energy. If spending fails, the no-energy
				// dialog appears and nothing else changes.
				if(!dri.App.account.unlimitedEnergy && !dri.App.account.SpendEnergy())
					CreateNoEnergyDialog();
				else
				{
					// The drain starts from the current fill point and keeps the fill duration, so
					// it runs at fill speed.
					m_rollbackProgress = true;
					m_restart = true;
					m_layer.enabled = false;
				}
				break;
			default:
				base.OnEvent(e);
				break;
		}
	}

	public override void ManualUpdate()
	{
		base.ManualUpdate();
		// A zero step while a dialog is open freezes the bar and the resurrect countdown.
		float ft = dialogPresent ? 0f : dri.App.realDeltaTime;
		ManualUpdate(ft);
	}

	void ManualUpdate(float dt)
	{
		if (m_resurrectWidget)
		{
			m_resurrectWidget.ManualUpdate(dt);

			// Runs once, when the timer first completes. It restarts the drain from full using the
			// rollback duration. Example: rollback time 1.5 and progress 0.4 give 0.6 s from 0.4
			// down to 0.
			if (!m_rollbackProgress && m_resurrectWidget.resurrectTimerComplete)
			{
				m_rollbackProgress = true;
				m_progressAnimationTime = _ProgressAnimationRollbackTime * m_progressValue;
				if (m_progressAnimationTime <= 0f) m_progressAnimationTime = 1f;
				m_progressTime = m_progressAnimationTime;
			}
		}

		if (m_energyIndicator)
			m_energyIndicator.ManualUpdate();

		if (m_restart)
		{
			// Restart proceeds once there is no bar, or the drain has reached zero, and once any
			// energy indicator has shown its spend effect.
			if (m_progress == null || (m_rollbackProgress && m_progressTime <= 0f))
			{
				if (!m_energyIndicator || (m_energyIndicator && m_energyIndicator.spendEffectShown))
				{
					dri.App.account.Save();
					m_layer.AddEvent(new Event("do_defeatRestart"));
				}
			}
		}

		if (m_progress != null)
		{
			if (!m_rollbackProgress)
			{
				if (m_progressTime >= m_progressAnimationTime)
				{
					m_progress.value = m_progressValue;
				}
				else
				{
					// Example: halfway through a 1 s fill toward 0.5, the bar shows 0.25.
					m_progress.value = (m_progressTime / m_progressAnimationTime) * m_progressValue;
					m_progressTime += dt;
				}
			}
			else
			{
				if (m_progressTime <= 0f)
				{
					m_progress.value = 0f;
				}
				else
				{
					// Same formula as the fill, but with the time left, so the bar shrinks
					// linearly toward zero.
					m_progress.value = (m_progressTime / m_progressAnimationTime) * m_progressValue;
					m_progressTime -= dt;
				}
			}
		}
	}
}
