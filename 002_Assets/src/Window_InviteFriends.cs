/*
 * Invite popup with share buttons for Facebook, Twitter, mail and either the play-games screen or
 * sign-in. A reward is driven by RewardManager.inviteState. Each share action sets WaitAction
 * through GiveReward, and OnApplicationPause moves it to ActionDone when the app resumes.
 * ManualUpdate then, once no other window is open, marks it Given and shows a cash reward dialog.
 * That dialog's event closes the window through the caller-supplied close event.
 */
using UnityEngine;
using ui;
using dri;
using dr;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_InviteFriends: Window 
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonClose;
	public TextButton.InspectorParams2 _ButtonInviteFriendFacebook;
	public TextButton.InspectorParams2 _ButtonInviteFriendTwitter;
	public TextButton.InspectorParams2 _ButtonInviteFriendPlayGames;
	public TextButton.InspectorParams2 _ButtonGPlus;
	public TextButton.InspectorParams2 _ButtonInviteFriendMail;
	
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;
	
	
	/// <summary>
	/// Caller-supplied close event; Init returns early if it is null.
	/// </summary>
	Event m_closeEvent;
	Layer m_layer;
	
	public override void CloseWindow()
	{
		m_layer.FireEvent(m_closeEvent);
	}
	
	public void Init(Event closeEvent, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null || closeEvent == null)
			return;
		m_closeEvent = closeEvent;
		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("window_inviteFriends", Renderer2D.RenderLayer.Layer3);
		if (m_layer == null)
			return;
		m_layer.opaque = true;
		CreateImage(_Background, m_layer);
		CreateCloseButton(_ButtonClose, m_layer);
		CreateButton(_ButtonInviteFriendFacebook, new Event("inviteFacebook_inviteFriendsWindow"), m_layer);
		CreateButton(_ButtonInviteFriendTwitter, new Event("inviteTwitter_inviteFriendsWindow"), m_layer);
		// Signed-in players get the play-games button and others a sign-in button; both are
		// created with m_layer.CreateButton instead of the Window helper.
		if (App.social.authenticated)
		{
			m_layer.CreateButton(_ButtonInviteFriendPlayGames, new Event ("inviteGameCenter_inviteFriendsWindow"));
		}
		else
		{
			m_layer.CreateButton(_ButtonGPlus, new Event ("signGooglePlus_inviteFriendsWindow"));
		}
		CreateButton(_ButtonInviteFriendMail, new Event("inviteMail_inviteFriendsWindow"), m_layer);
		
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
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
		case "inviteFacebook_inviteFriendsWindow":
			dr.Facebook.InviteFriends();
			// GiveReward returns true once WaitAction is set, so the window stays open to await
			// the return from the external app; it closes only if the state did not take.
			if (!GiveReward())
					CloseWindow();
			break;
			
		case "inviteTwitter_inviteFriendsWindow":
			pellavel.Url.Open(dr.Constants.galreNex_TwitterUrl);
			if (!GiveReward())
				CloseWindow();
			break;

		case "inviteGameCenter_inviteFriendsWindow":
			App.social.ShowLeaderboardUI();
			if (!GiveReward())
				CloseWindow();
			break;

		case "signGooglePlus_inviteFriendsWindow":
			// Sign-in neither changes the reward state nor closes the window.
			App.social.Authenticate();
			break;
			
		case "inviteMail_inviteFriendsWindow":
			pellavel.Url.Open(dr.Constants.inviteFriends_emailURL);
			if (!GiveReward())
				CloseWindow();
			break;

		// This name must match exactly the event ManualUpdate attaches to the reward dialog.
		case "rewardGiven_intiteFriendsWindow":
			CloseWindow();
			break;
		}
		
	}

	public override void ManualUpdate()
	{
		// Waits while any other window is present, so the reward dialog never stacks on another.
		if (!anyWindowPresent)
		{
			if (RewardManager.inviteState == RewardManager.RewardState.ActionDone)
			{
				// Reads the state back after assigning it and shows the dialog only if it now
				// reads Given.
				RewardManager.inviteState = RewardManager.RewardState.Given;
				if (RewardManager.inviteState == RewardManager.RewardState.Given)
					CreateRewardCashDialog(new Event("rewardGiven_intiteFriendsWindow"));
			}
		}
	}

	/// <summary>
	/// Ignores going into pause; on resume (pause false), a pending WaitAction becomes ActionDone,
	/// so coming back from the share target counts as the action done.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (pause)
			return;
		if (RewardManager.inviteState == RewardManager.RewardState.WaitAction)
			RewardManager.inviteState = RewardManager.RewardState.ActionDone;
	}
	
	/// <summary>
	/// Sets WaitAction and reports whether the state reads back as WaitAction.
	/// </summary>
	private bool GiveReward()
	{
		RewardManager.inviteState = RewardManager.RewardState.WaitAction;
		return (RewardManager.inviteState == RewardManager.RewardState.WaitAction);
	}
	
}
