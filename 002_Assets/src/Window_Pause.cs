/// <summary>
/// Shows the in-level pause menu on its own opaque layer and turns its buttons into confirmation
/// dialogs and outgoing events. Init decides which controls exist: Continue or Restart depending on
/// the current level's progress, and either an unlimited-energy image or a charge button plus a
/// live energy indicator. OnEvent handles the confirm chain for leaving and restarting, and spends
/// energy only after the player confirms. ManualUpdate ticks the indicator and, once a restart is
/// flagged, waits for the spend effect before saving and queuing "do_restart". CloseWindow and
/// ManualUpdate use m_layer, so Init must have created it first.
/// </summary>
public class Window_Pause : ui.Window
{
	//------------------------
	// new params
	//------------------------

	public			ui.Image.InspectorParams2		_Background;

	public			ui.TextButton.InspectorParams2	_ButtonMap;
	public			ui.TextButton.InspectorParams2	_ButtonRestart;
	public			ui.TextButton.InspectorParams2	_ButtonContinue;
	public			ui.TextButton.InspectorParams2	_ButtonClose;

	public			Widget_Level					_LevelWidget;
	public			ui.InspectorPos					_LevelPos;

	public			Widget_Mission					_MissionWidget;
	public			ui.InspectorPos					_MissionPos;

	public			Widget_EnergyIndicator			_EnergyIndicatorWidget;
	public			ui.InspectorPos					_EnergyIndicatorPos;

	public			ui.TextButton.InspectorParams2	_ChargeEnergyButton;
	public			ui.Image.InspectorParams2		_UnlimitedEnergy;


	public			UI_ImageGroup[]		_ImageGroups;
	public 	ui.StaticText.InspectorParams[]		_Texts;
	
	//------------------------
	// private variables
	//------------------------
	private Widget_EnergyIndicator	m_energyIndicator;
	/// <summary>
	/// Set only after a confirmed restart has paid its energy; ManualUpdate polls it.
	/// </summary>
	private bool	m_restart;

	private ui.Layer	m_layer = null;

	public override void CloseWindow()
	{
		// Pausing closes by asking the layer to resume rather than by destroying anything here.
		m_layer.FireEvent(new ui.Event("resume"));
	}

	public void Init(LevelDesc level, ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer)
	{
		if(createLayer == null)
			return;

		m_restart = false;

		// Hands both delegates to the base window; ManualDestroy later removes the layer through
		// m_destroyLayer.
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("window_pause", Renderer2D.RenderLayer.Layer2);
		if(m_layer == null)
			return;

		m_layer.opaque = true;

		CreateImage(_Background, m_layer);

		// Each optional widget is built only when a prefab is assigned and instantiation succeeds.
		if(_LevelWidget)
		{
			Widget_Level widget = InstantiateGui<Widget_Level>(_LevelWidget);
			if(widget)
			{
				widget.Init(level, true, _LevelPos, m_windowRect, m_layer);
			}
		}

		if(_MissionWidget)
		{
			Widget_Mission mission = InstantiateGui<Widget_Mission>(_MissionWidget);
			if(mission)
			{
				mission.Init(dri.App.account.mission, _MissionPos, m_windowRect, m_layer);
			}
		}

		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		CreateButton(_ButtonMap, new ui.Event("map_pauseWindow"), m_layer);
		CreateCloseButton(_ButtonClose, m_layer);
		
		// Battery levels offer Continue, which only closes the window; every other level offers
		// Restart instead.
		if(dr.LevelProgressHelper.IsBattery(dr.LevelProgressHelper.GetProgress(App.currentLevel)))
		{
			CreateCloseButton(_ButtonContinue, m_layer);
		}
		else
		{
			CreateButton(_ButtonRestart, new ui.Event("restart_pauseWindow"), m_layer);
		}

		// With unlimited energy no indicator is created, so m_energyIndicator stays null and a
		// confirmed restart proceeds on the very next update.
		if(dri.App.account.unlimitedEnergy)
		{
			CreateImage(_UnlimitedEnergy, m_layer);
		}
		else
		{
			CreateButton(_ChargeEnergyButton, new ui.Event("chargeEnergy_pauseWindow"), m_layer);

			m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget);
			if(m_energyIndicator)
			{
				m_energyIndicator.Init(_EnergyIndicatorPos, m_windowRect, m_layer);
			}
		}
	}

	public override void ManualDestroy()
	{
		if(m_destroyLayer != null && m_layer != null)
		{
			// The layer is removed by name and cleared, so a second call skips this block.
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}

		base.ManualDestroy();
	}

	public override  void OnEvent(ui.Event e)
	{
		// The base class sees every event first; only the three pause events below are handled
		// here.
		base.OnEvent(e);

		switch(e.name)
		{
		case "map_pauseWindow":
			CreateYesNoDialog("DO YOU REALLY WANT TO LEAVE LEVEL?", "WHOLE PROGRESS WILL BE LOST.",  new ui.Event("go_map"));
			break;

		case "restart_pauseWindow":
			// With zero energy the player gets the no-energy dialog instead of a confirmation.
			if(dri.App.account.energy == 0)
			{
				CreateNoEnergyDialog();
			}
			else
			{
				CreateYesNoDialog("DO YOU REALLY WANT TO RESTART?", string.Empty,  new ui.Event("doRestart_pauseWindow"));
			}
			break;

		case "doRestart_pauseWindow":
				// The && short-circuits: with unlimited energy SpendEnergy is never called. If
				// spending fails, the no-energy dialog is shown and no restart is flagged.
				if(!dri.App.account.unlimitedEnergy && !dri.App.account.SpendEnergy())
				{
					CreateNoEnergyDialog();
					break;
				}

				DestroyDialog();
			
				m_restart = true;
			break;
			
		default:
			break;
		}
	}

	public override void ManualUpdate()
	{
		if(m_energyIndicator)
		{
			m_energyIndicator.ManualUpdate();
		}

		if(m_restart)
		{
			// Parses as (indicator exists and spend effect shown) or no indicator. With energy 3
			// and no unlimited energy, the restart waits until the indicator has shown the spend;
			// with no indicator it happens at once.
			if(m_energyIndicator && m_energyIndicator.spendEffectShown || m_energyIndicator == null)
			{
				dri.App.account.Save();

				m_layer.AddEvent(new ui.Event("do_restart"));
			}
		}
	}
}
