/// <summary>
/// Shows a finished tournament's final place and, when there is a prize, the reward widget and a
/// sound. Both the Take Reward and Close buttons fire the same event carrying the tournament.
/// OnEvent claims whatever final prize the tournament holds, saves the account, and then closes
/// through the base screen.
/// </summary>
public class Window_TournamentResults : ui.Window
{
	//------------------------
	// new params
	//------------------------

	public			ui.Image.InspectorParams2			_Background;
	
	public			ui.TextButton.InspectorParams2		_ButtonTakeReward;
	public			ui.TextButton.InspectorParams2		_ButtonClose;
	
	public			ui.StaticText.InspectorParams		_Place;

	public			ui.InspectorPos						_TournamentRewardPos;
	public			Widget_TournamentReward				_TournamentRewardWidget;
	
	public			UI_ImageGroup[]						_ImageGroups;			
	public			ui.StaticText.InspectorParams[]		_Texts;
	
	public			UnityEngine.AudioClip				_RewardSound;

	//------------------------
	// private variables
	//------------------------
	
	private ui.Layer	m_layer = null;
	
	public override void CloseWindow()
	{
		m_layer.FireEvent(new ui.Event("destroyCustomWindow_baseScreen"));
	}

	public void Init(dr.Multiplayer.Tournament torunament, ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer)
	{
		if(createLayer == null)
			return;

		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("tournamentResults_window", Renderer2D.RenderLayer.Layer2);
		if(m_layer == null)
			return;
		
		m_layer.opaque = true;

		CreateImage(_Background, m_layer);
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		// A null tournament leaves finalPrize null, so only the Close button is built.
		dr.Multiplayer.FinalPrize finalPrize = torunament ? torunament.finalPrize : null;

		// Take Reward appears only for a real prize; otherwise Close sends the identical event.
		if(finalPrize && !finalPrize.noPrize)
		{
			CreateButton(_ButtonTakeReward, new ui.Event("takeReward_tournamentResultsWindow", torunament), m_layer);
		}
		else
		{
			CreateButton(_ButtonClose, new ui.Event("takeReward_tournamentResultsWindow", torunament), m_layer);
		}

		// Without a prize record there is no place text or reward to show.
		if(!finalPrize)
			return;

		// The place number is written into the shared inspector params before the text is created
		// from them.
		_Place._Text = finalPrize.finalPlace.ToString();
		m_layer.CreateText(_Place);

		if(!finalPrize.noPrize)
		{
			if(_TournamentRewardWidget)
			{
				Widget_TournamentReward reward = InstantiateGui<Widget_TournamentReward>(_TournamentRewardWidget);
				reward.Init(finalPrize, _TournamentRewardPos, m_windowRect, m_layer);
			}

			// The sound plays only for an actual prize, whether or not the reward widget is
			// assigned.
			ui.UI.PlaySound(_RewardSound);
		}
	}

	public override void ManualDestroy()
	{
		if(m_destroyLayer != null && m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}
		
		base.ManualDestroy();
	}

	public override void OnEvent(ui.Event e)
	{
		switch(e.name)
		{
		case "takeReward_tournamentResultsWindow":

			// The is check guards against events whose param is not a tournament.
			if(e.param is dr.Multiplayer.Tournament)
			{
				dr.Multiplayer.Tournament torunament = e.param as dr.Multiplayer.Tournament;

				// A tournament with a finalPrize is claimed even when noPrize is set, since the
				// Close button sends this same event.
				if(torunament && torunament.finalPrize)
				{
					dr.Multiplayer.FinalPrize finalPrize = torunament.finalPrize;
					dr.Multiplayer.OnClaimTournamentPrize(torunament.id);
					dri.App.account.ClaimTournamentReward(torunament.id, finalPrize.money, finalPrize.itemID);
					dri.App.account.Save();
				}
			}

			// The window closes whether or not a claim happened.
			CloseWindow();
			break;

		default:
			break;
		}
	}
}
