/*
 * Shows one modal window over the HUD, chosen from the Params given to Init: a pause window, or
 * after a defeat either a survival or a regular defeat window, depending on the level's progress
 * type. Init stores the params and builds the window. OnEvent builds it again when the
 * energy-charge window closes or the custom window is destroyed. Before an energy-charge window
 * replaces a defeat window, the current countdown is saved so the rebuilt window resumes from it.
 */
using UnityEngine;

public class Screen_HUD : ui.Screen
{	
	public class Params
	{
		public enum Type
		{
			Pause,
			Defeat,
			/// <summary>
			/// Death is another name for Defeat with the same value, so CreateWindow handles both
			/// in one case.
			/// </summary>
			Death = Defeat,
		}
		
		public Type        type;
		
		public LevelDesc level;
		public bool animated;
	}

	public Window_Pause _PauseWindow;
	public Window_Defeat _DefeatWindow;
	public Window_DefeatSurvival _DefeatSurvivalWindow;
	
	private Params m_params = null;
	
	/// <summary>
	/// Countdown handed to defeat windows; set to 10 on each Init, then replaced by the live
	/// window's countdownTimer when its energy button is pressed.
	/// </summary>
	private int m_coundDownTime;
	
	public override void Init(ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer, System.Object param)
	{	
		if(createLayer == null)
			return;
		
		m_coundDownTime = 10;
		
		base.Init(createLayer, destroyLayer, param);
		
		m_params = param as Params;
		
		CreateWindow();
	}
	
	public override void OnEvent(ui.Event e)
	{	
		base.OnEvent(e);
		
		switch(e.name)
		{
		    case "close_chargeEnergyWindow":
		        CreateWindow();
		    break;
			
			case "chargeEnergy_defeatWindow":
			{
				Window_Defeat window = customWindow as Window_Defeat;
				if(window != null)
					m_coundDownTime = window.countDownTimer;			
				
				CreateEnergyChargeWindow();
			}
			break;
			
			case "chargeEnergy_pauseWindow":
			{
				CreateEnergyChargeWindow();
			}
			break;
			
			case "destroyCustomWindow_baseScreen":
			{
				// Rebuilds only if nothing else took the custom window slot.
				if(!customWindowPresent)
    				CreateWindow();
			}
			break;
		}
	}
	
	private void CreateWindow()
	{
		if(m_params == null)
			return;
		
		switch(m_params.type)
		{
			case Params.Type.Pause: 
			    CreatePause(); 
			    break;
			    
			case Params.Type.Defeat: 
			{
			    if(dr.LevelProgressHelper.IsSurvival(dr.LevelProgressHelper.GetProgress(m_params.level)))
			         CreateDefeatSurvival();
			    else
				     CreateDefeat(); 
			}
			break;			
		}
	}
	
	
	
	private void CreatePause()
	{
		if(!_PauseWindow)
			return;
		
		Window_Pause window = InstantiateGui<Window_Pause>(_PauseWindow);
		
		if(!window)
			return;
		
		window.Init(m_params.level, m_createLayer, m_destroyLayer);
		SetCustomWindow(window);
	}
	
	private void CreateDefeat()
	{
		if(!_DefeatWindow)
			return;
		
		Window_Defeat window = InstantiateGui<Window_Defeat>(_DefeatWindow);
		
		if(!window)
			return;
		
		window.Init(m_params.level, App.LStates, m_params.animated, m_coundDownTime, m_createLayer, m_destroyLayer);
		SetCustomWindow(window);
		
		// Only the first defeat window animates; windows rebuilt from the same Params appear
		// without animation.
		m_params.animated = false;
	}
	
	private void CreateDefeatSurvival()
	{
		if(!_DefeatSurvivalWindow)
			return;
		
		Window_DefeatSurvival window = InstantiateGui<Window_DefeatSurvival>(_DefeatSurvivalWindow);
		
		if(!window)
			return;
		
		window.Init(m_params.level, App.LStates, m_params.animated, m_coundDownTime, m_createLayer, m_destroyLayer);
		SetCustomWindow(window);
		
		m_params.animated = false;
	}
}
