/*
 * Builds the level-start popup on two layers: an opaque content layer and a buttons layer given
 * order 1. Init offers either a Play button or a countdown timer; it shows the timer when a
 * special level is not ready or the daily challenge is already complete. It also shows either an
 * unlimited-energy image or a charge button with an energy indicator. Pressing Play checks
 * batteries and energy, may offer a watch-for-reward window, then spends energy and sets
 * m_startLevel. ManualUpdate swaps the timer for Play once the wait ends. After the indicator's
 * spend effect, it uses a battery if required, saves and starts the level.
 */
using UnityEngine;
using ui;
using dri;
using dr;
using pellavel.ads;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_Level: Window 
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonPlay;
	public TextButton.InspectorParams2 _ButtonClose;
    public Widget_EnergyIndicator _EnergyIndicatorWidget;
	public InspectorPos _EnergyIndicatorPos;
    public TextButton.InspectorParams2 _ChargeEnergyButton;
    public Image.InspectorParams2 _UnlimitedEnergy;
    public Widget_Level _LevelWidget;
    public InspectorPos _LevelPos;
    public Widget_LevelPicture _LevelPicture;
    public InspectorPos _LevelPicturePos;
    public Widget_SpecialLevel _SpecialLevelWidget;
    public TimeControl.InspectorParams _Timer;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	
    Widget_EnergyIndicator m_energyIndicator;
	Layer m_layer;
    Layer m_buttonsLayer;
    /// <summary>
    /// Set once energy has been spent; ManualUpdate then keeps trying to start the level each frame
    /// until the spend effect is shown.
    /// </summary>
    bool m_startLevel;
    LevelDesc m_level;
    TimeControl m_timer;
    /// <summary>
    /// Carries the level as its payload and is fired by CloseWindow.
    /// </summary>
    Event m_closeEvent;

    public override void CloseWindow()
    {
        m_layer.FireEvent(m_closeEvent);

    }
	
	public void Init(Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer, LevelDesc level)
	{
		// A missing level or createLayer leaves the window uninitialised.
		if (createLayer == null || !level)
			return;
        m_level = level;
        m_startLevel = false;
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("window_level", Renderer2D.RenderLayer.Layer2);
		// Buttons live on their own layer, so Play can disable all of them at once without
		// touching the content.
		m_buttonsLayer = createLayer("window_level_buttons", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null || m_buttonsLayer == null)
			return;
		m_layer.opaque = true;
		m_buttonsLayer.SetOrder(1);
		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
        // A special level that is not ready yet gets a countdown to its availability instead of
        // Play.
        if (level.special && !App.account.isSpecialLevelReady)
        {
            m_timer = CreateTimer(_Timer, m_layer);
            if (m_timer != null)
                m_timer.time = App.account.nextSpecialLevelTimeLeft;
        }
        else if (LevelProgressHelper.IsDailyChallenge(LevelProgressHelper.GetProgress(level)) && App.account.isDailyChallengeComplete)
        {
            m_timer = CreateTimer(_Timer, m_layer);
            if (m_timer != null)
                m_timer.time = App.account.nextDailyBonusTimeLeft;
        }
        else
        {
            CreateButton(_ButtonPlay, new Event("startLevel_levelWindow"), m_buttonsLayer);
        }
        m_closeEvent = new Event("close_level_window", level);
		CreateCloseButton(_ButtonClose, m_buttonsLayer);
        // With unlimited energy there is no charge button and m_energyIndicator stays null, which
        // ManualUpdate treats as nothing to wait for.
        if (App.account.unlimitedEnergy)
        {
            CreateImage(_UnlimitedEnergy, m_layer);
        }
        else
        {
            CreateButton(_ChargeEnergyButton, new Event("chargeEnergy"), m_buttonsLayer);
            m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget);
            if (m_energyIndicator)
				m_energyIndicator.Init(_EnergyIndicatorPos, m_windowRect, m_layer);
        }
        if (_LevelWidget)
        {
            Widget_Level levelWidget = InstantiateGui<Widget_Level>(_LevelWidget);
            levelWidget.Init(level, false, _LevelPos, m_windowRect, m_layer);
        }
        // Special levels use the special widget and never the plain picture, even if the special
        // widget is unset.
        if (level.special)
        {
            if (_SpecialLevelWidget)
            {
                Widget_SpecialLevel levelWidget = InstantiateGui<Widget_SpecialLevel>(_SpecialLevelWidget);
                levelWidget.Init(level, _LevelPicturePos, m_windowRect, m_layer);
            }
        }
        else if (_LevelPicture)
        {
            Widget_LevelPicture levelWidget = InstantiateGui<Widget_LevelPicture>(_LevelPicture);
            levelWidget.Init(level, _LevelPicturePos, m_windowRect, m_layer);
        }

    }
	
	public override void ManualDestroy()
	{
		if (m_destroyLayer != null)
		{
			// Both layers are released through the same callback, the buttons layer first.
			if (m_buttonsLayer != null)
			{
				m_destroyLayer(m_buttonsLayer.name);
				m_buttonsLayer = null;
			}
			if (m_layer != null)
			{
				m_destroyLayer(m_layer.name);
				m_layer = null;
			}
		}
		
		base.ManualDestroy();
	}

    public override void OnEvent(Event e)
    {
        // The base handler sees every event first, including the ones handled below.
        base.OnEvent(e);

        switch (e.name)
        {
            case "startLevel_levelWindow":
				// The battery check runs before the energy check, and unlimited energy skips the
				// energy check entirely.
				if (LevelProgressHelper.IsBattery(LevelProgressHelper.GetProgress(m_level)) && App.account.batteries <= 0)
                {
                    CreateYesNoDialog("You have no batteries.", "Would you like to buy some?", new Event("buyBatteries_levelWindow"));
                }
                else
                if (!App.account.unlimitedEnergy && App.account.energy <= 0)
                {
                    CreateNoEnergyDialog();
                }
                else
                {
                    // Disabling the buttons prevents a second start or close while the level is
                    // being started.
                    m_buttonsLayer.enabled = false;

					// The watch-for-reward window is offered only after at least one completed
					// level, without the NoAds item, and when a reward is available; energy is
					// then spent when that window closes.
					if (App.account.CalculateCompletedLevels() > 0 && !App.account.HasSpecialItem(SpecialItem.Type.NoAds) && Widget_WatchForRewardButton.IsAvailable())
					{
						CreateWatchForRewardWindow(Widget_WatchForRewardButton.reward, Widget_WatchForRewardButton.rewardType, "closeWatchForRewardWindow_levelWindow");
					}
					else
					{
						if (!App.account.unlimitedEnergy)
							App.account.SpendEnergy();
						m_startLevel = true;
					}
                }
                break;
			
			case "closeWatchForRewardWindow_levelWindow":
				DestroyCustomWindow();
				if (!App.account.unlimitedEnergy)
					App.account.SpendEnergy();
				m_startLevel = true;
				break;
			
            case "buyBatteries_levelWindow":
			// Opens the shop on its inventory tab with batteries shown.
			Screen_Shop.Params shopParams = new Screen_Shop.Params();
			shopParams.tab = Screen_Shop.Tab.Inventory;
			shopParams.inventoryShowBatteries = true;
			App.LoadMainMenu(DR_Menu.MenuScreen.Shop, shopParams, true);
                break;
        }
    }


    public override void ManualUpdate()
    {
        base.ManualUpdate();

        if (m_energyIndicator)
        {
            m_energyIndicator.ManualUpdate();
        }
        
        if (m_timer != null)
        {
            m_timer.Update();
            bool special = m_level.special;
            // Special levels switch to Play once ready; daily-challenge levels switch once the
            // challenge no longer reads as complete. Clearing m_timer ensures the Play button is
            // created only once.
            if ((special && App.account.isSpecialLevelReady) || (!special && !App.account.isDailyChallengeComplete))
            {                
                m_timer.visible = false;
                m_timer = null;
                CreateButton(_ButtonPlay, new Event("startLevel_levelWindow"), m_buttonsLayer);
            }
        }
        
        if (m_startLevel)
        {
            // Without an indicator the level starts at once; otherwise it waits for the
            // indicator's spend effect.
            if (!m_energyIndicator || (m_energyIndicator && m_energyIndicator.spendEffectShown))
            {
				// A battery is consumed only at the actual start, after the earlier check ensured
				// one was available.
				if (LevelProgressHelper.IsBattery(LevelProgressHelper.GetProgress(m_level)))
                    App.account.UseBattery();

                App.account.Save();
                App.StartGameLevel(m_level);
            }
        }


    }

}
