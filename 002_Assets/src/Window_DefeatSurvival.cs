/*
 * Shows the defeat window for survival-style levels. It has the same buttons, energy widgets,
 * level statistics and resurrect widget as the standard defeat window, but no progress bar. One
 * rewards widget is chosen by level kind: tournament info, battery bonus rewards or survival
 * rewards. A restart first checks batteries on battery levels, then energy. ManualUpdate waits for
 * the energy spend effect, uses a battery on battery levels, saves, and queues do_defeatRestart.
 * In tournaments, the restart button is enabled and visible only while the tournament is alive.
 */
using UnityEngine;
using System.Collections.Generic;
using dr;
using ui;
using Multiplayer = dr.Multiplayer;
using LevelProgressHelper = dr.LevelProgressHelper;
using LevelStates = dr.LevelStates;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_DefeatSurvival : Window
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
	public Widget_RewardsSurvivial _RewardsWidget;
	public Widget_RewardsBonus _RewardsBonusWidget;
	public Widget_TournamentInfo _TournamentInfoWidget;
	public InspectorPos _RewardsPos;
	public Widget_EnergyIndicator _EnergyIndicatorWidget;
	public InspectorPos _EnergyIndicatorPos;
	public TextButton.InspectorParams2 _ChargeEnergyButton;
	public Image.InspectorParams2 _UnlimitedEnergy;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	public AudioClip _Sound;

	/// <summary>
	/// Kept so that ManualUpdate can toggle the button each frame.
	/// </summary>
	TextButton m_buttonRestart;

	Layer m_layer;
	/// <summary>
	/// Kept so that OnEvent and ManualUpdate can recheck whether this is a battery level.
	/// </summary>
	LevelDesc m_level;
	Multiplayer.Tournament m_tournament;
	bool m_restart;

	Widget_Resurrect m_resurrectWidget;
	Widget_EnergyIndicator m_energyIndicator;
	/// <summary>
	/// Only the tournament info widget is added here, so it is the only one updated through this
	/// list.
	/// </summary>
	List<Widget> m_widgets = new List<Widget>();

	public override void CloseWindow()
	{
		m_layer.FireEvent(new Event("do_defeatGoMap"));
	}

	public void Init(LevelDesc level, LevelStates lstates, bool animated, int countDownTime, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null) return;

		m_level = level;
		m_restart = false;

		InitWindow(createLayer, destroyLayer);

		m_layer = createLayer("window_defeat", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null) return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		CreateCloseButton(_ButtonMap, m_layer);
		m_buttonRestart = CreateButton(_ButtonRestart, new Event("restart_defeatWindow"), m_layer);

		dr.LevelProgress lp = LevelProgressHelper.GetProgress(level);
		bool isBattery = LevelProgressHelper.IsBattery(lp);
		bool isTournament = LevelProgressHelper.IsTournament(lp);

		// The tournament is looked up by the static LevelDesc.tournamentID, not through the level
		// argument.
		if (isTournament)
			m_tournament = Multiplayer.GetTournament(LevelDesc.tournamentID);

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

		// The resurrect widget and all rewards widgets need both a level and level states.
		if (level && lstates != null)
		{
			if (_ResurrectWidget)
			{
				if (_Adrenaline)
				{
					_Adrenaline._Price._Coins = dri.App.account.CalcResurrectCost(App.LStates.Player_Resurrect).coins;
				}
				m_resurrectWidget = InstantiateGui<Widget_Resurrect>(_ResurrectWidget);
				if(m_resurrectWidget)
					m_resurrectWidget.Init(_Adrenaline, Mathf.Min(lstates.randomBoxPicked, dri.App.account.backpackSlotCount), countDownTime, _ResurrectPos, m_windowRect, m_layer);
			}

			// A tournament level gets tournament info even when it is also a battery level.
			if (isTournament)
			{
				if(_TournamentInfoWidget)
				{
					Widget_TournamentInfo w = InstantiateGui<Widget_TournamentInfo>(_TournamentInfoWidget);
					if (w)
					{
						w.Init(m_tournament, false, _RewardsPos, m_windowRect, m_layer);
						m_widgets.Add(w);
					}
				}

			}
			else if (isBattery)
			{
				if (_RewardsBonusWidget)
				{
					Widget_RewardsBonus w = InstantiateGui<Widget_RewardsBonus>(_RewardsBonusWidget);
					if (w)
						w.Init(level, lstates, _RewardsPos, UI.screenRect, m_layer);
				}
			}
			else
			{
				if (_RewardsWidget)
				{
					Widget_RewardsSurvivial w = InstantiateGui<Widget_RewardsSurvivial>(_RewardsWidget);
					if (w)
						w.Init(level, lstates, _RewardsPos, UI.screenRect, m_layer);
				}
			}
		}

		Sound.PlaySound(_Sound);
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
				// Batteries are checked before energy. On a battery level with zero or fewer
				// batteries, the purchase offer appears and no energy is spent.
				if (LevelProgressHelper.IsBattery(LevelProgressHelper.GetProgress(m_level)) && dri.App.account.batteries <= 0)
				{
					CreateYesNoDialog("You have no batteries.", "Would you like to buy some?",
						new Event("buyBatteries_defeatSurvivalWindow"), new Event("closeDialog_defeatSurvivalWindow"));
				}
				else if(!dri.App.account.unlimitedEnergy && !dri.App.account.SpendEnergy())
					CreateNoEnergyDialog();
				else
				{
					m_restart = true;
					m_layer.enabled = false;
				}
				break;
			case "buyBatteries_defeatSurvivalWindow":
				Screen_Shop.Params shopParams2 = new Screen_Shop.Params();
				shopParams2.tab = Screen_Shop.Tab.Inventory;
				shopParams2.inventoryShowBatteries = true;
				// Leaves the level for the main menu shop, on the inventory tab with batteries
				// shown.
				App.LoadMainMenu(DR_Menu.MenuScreen.Shop, shopParams2, true);
				break;
			case "closeDialog_defeatSurvivalWindow":
				// Declining closes only the dialog and leaves the defeat window in place.
				DestroyDialog();
				break;
			default:
				base.OnEvent(e);
				break;
		}
	}

	public override void ManualUpdate()
	{
		base.ManualUpdate();
		float ft = dialogPresent ? 0f : dri.App.realDeltaTime;
		ManualUpdate(ft);
	}

	void ManualUpdate(float dt)
	{
		foreach (Widget wid in m_widgets)
			wid.ManualUpdate();

		if (m_resurrectWidget)
			m_resurrectWidget.ManualUpdate(dt);

		if (m_energyIndicator)
			m_energyIndicator.ManualUpdate();

		// Enabled and visible both follow the tournament's alive flag, every frame.
		if (m_tournament && m_buttonRestart != null)
		{
			bool enable = m_tournament.alive;
			m_buttonRestart.enabled = enable;
			m_buttonRestart.visible = enable;
		}

		if (m_restart)
		{
			if (!m_energyIndicator || (m_energyIndicator && m_energyIndicator.spendEffectShown))
			{
				// The battery is used only when the restart goes ahead, and before the save, so
				// the save includes it.
				if (LevelProgressHelper.IsBattery(LevelProgressHelper.GetProgress(m_level)))
					dri.App.account.UseBattery();

				dri.App.account.Save();
				m_layer.AddEvent(new Event("do_defeatRestart"));
			}
		}
	}
}
