/*
 * Builds an energy-recharge popup on an opaque layer and moves it between three modes: normal
 * display, a charging animation after a paid or free full charge, and waiting for a rewarded
 * video. Init creates the widgets and may raise a one-time free-charge dialog. It then calls
 * ManualUpdate once, so button visibility matches the current energy before the first frame.
 * OnEvent's charge paths hide the purchase controls, disable the layer and set m_charging.
 * ManualUpdate then blinks the charging text until the indicator reports its animation done. While
 * m_onVideo is set, repeat video requests are ignored; once the ad ends, ManualUpdate collects any
 * granted reward.
 */
using UnityEngine;
using ui;
using dri;
using dr;
using pellavel.ads;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_EnergyCharge: Window
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonCharge;
	public TextButton.InspectorParams2 _ButtonContinue;
	public TextButton.InspectorParams2 _ButtonWatch;
	public TextButton.InspectorParams2 _ButtonWatchUnavailable;
	public TextButton.InspectorParams2 _ButtonClose;
	public MoneyControl.InspectorParams _FullChargeCost;
	public TimeControl.InspectorParams _EneryChargeTimer;
	public StaticText.InspectorParams _FullEnergyText;
	public StaticText.InspectorParams _ChargingText;
	/// <summary>
	/// Length in seconds of each visible or hidden phase of the charging text blink; ManualUpdate
	/// divides the elapsed charging time by it.
	/// </summary>
	public float _ChargingBlinkTime;
	public Widget_EnergyIndicator _EnergyIndicatorWidget;
	public InspectorPos _EnergyIndicatorPos;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	
	/// <summary>
	/// True from a successful full charge until the energy indicator finishes its animation; while
	/// set, ManualUpdate skips the normal refresh and the reward check.
	/// </summary>
	bool m_charging;
	float m_chargingTime;
	/// <summary>
	/// True from a successful ShowRewardedVideo call until AdManager reports the video is over; it
	/// blocks further watch requests meanwhile.
	/// </summary>
	bool m_onVideo;
	Widget_EnergyIndicator m_energyIndicator;
	TimeControl m_timer;
	StaticText m_fullEnergy;
	StaticText m_chargingText;
	TextButton m_buttonCharge;
	TextButton m_buttonView;
	TextButton m_buttonContinue;
	MoneyControl m_cost;
	Layer m_layer;

	/// <summary>
	/// Closes by firing an event on the layer; OnEvent has no case for this name, so if it reaches
	/// this window it falls through to base.OnEvent.
	/// </summary>
	public override void CloseWindow()
	{
		m_layer.FireEvent(new Event("close_chargeEnergyWindow"));
	}
	
	public void Init(Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null)
			return;
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("chargeEnergy_window", Renderer2D.RenderLayer.Layer2);
		if (m_layer == null)
			return;
		m_layer.opaque = true;
		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
		
		m_buttonCharge = CreateButton(_ButtonCharge, new Event ("charge_chargeEnergyWindow"), m_layer);
		// The Continue button is stored so ManualUpdate can swap it with the Charge button; the
		// plain close button is not stored.
		m_buttonContinue = CreateCloseButton(_ButtonContinue, m_layer);
		CreateCloseButton(_ButtonClose, m_layer);
		// The watch button exists only when rewarded video is supported, so m_buttonView can be
		// null and is null-checked everywhere below.
		if (AdManager.isRewardedVideoSupported) // video supported?
		{
						// The active look is used only when a video is ready and energy is not
						// full; both looks send the same event, and OnEvent re-checks both
						// conditions.
						m_buttonView = CreateButton(AdManager.IsVideoAvailable(VideoReward.Energy) && !App.account.fullEnergy ? _ButtonWatch : _ButtonWatchUnavailable, new Event ("viewVideo_chargeEnergyWindow"), m_layer);       
		}
		// Shows a cost of 10 coins, the same amount OnEvent checks before charging.
		m_cost = CreateMoney(10, _FullChargeCost, m_layer);
		m_timer = CreateTimer(_EneryChargeTimer, m_layer);
		m_fullEnergy = CreateText(_FullEnergyText, m_layer);
		m_chargingText = CreateText(_ChargingText, m_layer);
		m_chargingText.visible = false;
		
		m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget);
		if (m_energyIndicator)
			m_energyIndicator.Init(_EnergyIndicatorPos, m_windowRect, m_layer);

		// first time only
		if (App.account.energy == 0 && !App.account.freeCharged)
			CreateOkDialog("First time energy will be charged for free", string.Empty, new Event ("chargeForFree_energyChargeWindow"));

		// Applies the normal-mode visibility rules straight away rather than waiting for the first
		// frame.
		ManualUpdate();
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
            case "charge_chargeEnergyWindow":
                // The 10-coin threshold matches the cost shown by m_cost.
                if (App.account.money.coins < 10)
                {
                    CreateNoEnoughCoinsDialog();
                }
                else
				{
						App.account.ChargeFullEnergy();
						// Saves before the animation starts, so the charge is kept even if the
						// window is closed mid-animation.
						App.account.Save();
					
						m_buttonCharge.visible = false;
        				if (m_buttonView != null)
		            		m_buttonView.visible = false;
						m_fullEnergy.visible = false;
						m_cost.visible = false;
                // Disabling the layer blocks input until ManualUpdate re-enables it when the
                // charge animation ends.
                this.m_layer.enabled = false;
						m_energyIndicator.ShowChargeAnimation();
                this.m_charging = true;
                this.m_chargingTime = 0.0f;
                }
                break;

            case "viewVideo_chargeEnergyWindow":
        		if (m_onVideo)
            		break;

                // Re-checks the conditions that chose the button look, since the state can change
                // after Init.
                if (App.account.fullEnergy)
                {
                    CreateOkDialog("Your energy is full", string.Empty);
                    return;
                }
				// video reward
                if (!AdManager.IsVideoAvailable (VideoReward.Energy))
				{
					CreateOkDialog("There are no videos available right now.", "Please check back again soon.");
					return;
				}

		        // Only a video that actually starts opens the wait window and sets m_onVideo; if
		        // it does not start, nothing visible happens.
		        if(AdManager.ShowRewardedVideo(VideoReward.Energy)) // display a rewarded video
        		{
            		CreateWaitWindow();
		            m_onVideo = true;
        		}		
                break;
            case "chargeForFree_energyChargeWindow":
                // Removes the first-time OK dialog before charging.
                DestroyDialog();
                // If the free charge fails, the window stays in normal mode with an error dialog
                // and no animation.
                if (!App.account.ChargeFullEnergyFree())
                {
                    CreateOkDialog("Error", string.Empty);
                }
                else
				{
						App.account.Save();
					
						m_buttonCharge.visible = false;
        				if (m_buttonView != null)
		            		m_buttonView.visible = false;
						m_fullEnergy.visible = false;
						m_cost.visible = false;
		                this.m_layer.enabled = false;
						m_energyIndicator.ShowChargeAnimation();
		                this.m_charging = true;
		                this.m_chargingTime = 0.0f;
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
        m_energyIndicator.ManualUpdate();
		if (m_charging)
        {
            if (!m_energyIndicator.chargingAnimationShown)
            {
                m_chargingTime += App.realDeltaTime;
				// Example with _ChargingBlinkTime 0.5: at 1.2 s, floor(2.4) is 2, which is even,
				// so the text is shown; at 0.7 s, floor(1.4) is 1, so it is hidden.
				bool visible = Mathf.FloorToInt(m_chargingTime / _ChargingBlinkTime) % 2 == 0;
                m_chargingText.visible = visible;
            }
            else
            {
                // When the animation is done, the text is hidden, only Continue is offered and
                // input is restored; the return skips the normal refresh for this frame.
                m_charging = false;
				m_chargingText.visible = false;
				m_buttonContinue.visible = true;
                m_layer.enabled = true;
            }
			return;
        }
		
		if (m_onVideo)
		{
			// wait end video
			if (!AdManager.onVideo)
			{
	            DestroyWaitWindow();
		        m_onVideo = false;
        	}
			// While the video plays, rewards are not polled and visibility is not refreshed.
			return;
		}
        else
        {
            //check reward
            int energyReward = AdManager.GetVideoReward(VideoReward.Energy);
            // The reward is applied and saved, then dropped from AdManager, so later frames do not
            // grant it again.
            if (energyReward > 0)
            {
                CreateOkDialog("You received " + energyReward + " energy", string.Empty);
                App.account.ChargeEnergy(energyReward);
                App.account.Save();
                AdManager.DropVideoReward(VideoReward.Energy);
            }
		}
		// In normal mode, full energy swaps Charge and its cost for Continue and the full-energy
		// text; otherwise the reverse.
		bool fullEnergy = App.account.fullEnergy;
        m_buttonCharge.visible = !fullEnergy;
        m_buttonCharge.enabled = !fullEnergy;
		m_cost.visible = !fullEnergy;
        m_buttonContinue.visible = fullEnergy;
        m_buttonContinue.enabled = fullEnergy;
        m_fullEnergy.visible = fullEnergy;
        // The watch button is shown again on every normal refresh, which undoes its hiding during
        // charging.
        if (m_buttonView != null)
            m_buttonView.visible = true;

        // Shows the time left until energy fully regenerates.
        m_timer.time = App.account.fullRegenEnergyTimer;
	}
}
