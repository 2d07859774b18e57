/*
 * Builds and runs the main menu screen. Init creates one layer with the background, images, texts
 * and navigation buttons, plus optional widgets: unread-count badges, special-offer and tournament
 * countdown buttons, and a discount banner. Each optional widget appears only when its prefab and
 * data are present. Clicks return as named ui.Event objects, and OnEvent switches on them to
 * navigate, open custom windows or handle a cloud-save download or upload. ManualUpdate runs each
 * update: it ticks the timers, drops a stale offer button, may prompt for cloud sync or Facebook
 * login, and polls the operation recorded in m_waitFor and m_uploadRequest, which OnEvent sets.
 */
using UnityEngine;

/// <summary>
/// Главное меню.
/// </summary>
public class Screen_MainMenu : ui.Screen
{
	/// <summary>
	/// Optional Init argument; the cloud sync window opens at once only when showCloudSynkWindow is
	/// true and request is non-null.
	/// </summary>
	public class Params
	{
		public bool showCloudSynkWindow;
		public dr.GameServer_Azure.IRequest request;
	}

	#region MenuAppearance

	public ui.Image.InspectorParams2 _Background;

	public ui.TextButton.InspectorParams2 _ButtonPlay;
	public ui.TextButton.InspectorParams2 _ButtonShop;
	public ui.TextButton.InspectorParams2 _ButtonProgress;
	public ui.TextButton.InspectorParams2 _ButtonOptions;
	public ui.TextButton.InspectorParams2 _ButtonSocial;
	public ui.TextButton.InspectorParams2 _ButtonjalroDexPage;
	public Widget_Badge _BageWidget;
	public ui.InspectorPos _NewsNumberPos;
	public ui.InspectorPos _FacebookNumberPos;
	public ui.InspectorPos _SocialNumberPos;

	public ui.TextButton.InspectorParams2 _LikeButton;

	public UI_ImageGroup[] _ImageGroups;
	public ui.StaticText.InspectorParams[] _Texts;

	public Widget_TimerButton _SpecialOfferButtonWidget;
	public ui.InspectorPos _SpecialOfferButtonPos;

	public Window_SpecialOffer _SpecialOfferWindow;

	public Window_LoginToFacebook _LoginToFacebookWindow;

	public Widget_TimerButton _TournamentButtonWidget;
	public ui.InspectorPos _TournamentButtonPos;

	public ui.TextButton.InspectorParams2 _ButtonDiscountBanner;
	public ui.Image.InspectorParams2 _NewDiscountBadge;
	#endregion

	/// <summary>
	/// Kept so the matching click events can hide them; the ranks badge made in Init is not stored,
	/// so nothing hides it later.
	/// </summary>
	Widget_Badge m_newsBadge;
	Widget_Badge m_facebookBadge;

	/// <summary>
	/// The offer the special-offer button was built for; ManualUpdate compares it by reference with
	/// the account's current offer to detect a change.
	/// </summary>
	private SpecialOfferShopItem m_offer;
	private Widget_TimerButton m_specialOfferButton;

	private Widget_TimerButton m_tournamentButton;

	#region Init/Destroy/Event

	/// <summary>
	/// The asynchronous operation the wait window is covering; only one at a time, because
	/// CreateWaitWindow(WaitFor) ignores calls while this is not None.
	/// </summary>
	private enum WaitFor
	{
		None,
		Facebook,
		UploadGameData
	}

	private ui.Layer m_layer;

	private WaitFor m_waitFor = WaitFor.None;
	/// <summary>
	/// Upload request from OverrideGameData, polled by ManualUpdate until Done, Error or timeout,
	/// then reset to null.
	/// </summary>
	private dr.GameServer_Azure.IRequest m_uploadRequest = null;


	public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
	{
		// Runs before the null check, so it happens even when no layer can be created.
		pellavel.ads.AdManager.LoadMoreApp(pellavel.ads.AdPlace.Options);

		// Without a layer factory nothing can be drawn, so the screen returns before base.Init.
		if (createLayer == null)
			return;

		base.Init(createLayer, destroyLayer, param);
		
		m_layer = createLayer("main_screen", Renderer2D.RenderLayer.Layer0);
		if (m_layer == null)
			return;

		m_layer.CreateImage(_Background);

		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);

		m_layer.CreateButton(_ButtonPlay, new ui.Event("goMap_mainMenuScreen"));
		m_layer.CreateButton(_ButtonShop, new ui.Event("screen_shop"));
		m_layer.CreateButton(_ButtonProgress, new ui.Event("screen_progress"));
		m_layer.CreateButton(_ButtonOptions, new ui.Event("screen_options"));
		m_layer.CreateButton(_ButtonSocial, new ui.Event("screen_social"));
		m_layer.CreateButton(_ButtonjalroDexPage, new ui.Event("mainMenuScreen_jalrodexPage"));

		// _BageWidget is the prefab for up to three badges, each instantiated only when its count
		// is above zero.
		if (_BageWidget)
		{
			if (App.unreadNewsCount > 0)
			{
				m_newsBadge = InstantiateGui<Widget_Badge>(_BageWidget);
				if (m_newsBadge)
					m_newsBadge.Init(App.unreadNewsCount, _NewsNumberPos, ui.UI.screenRect, m_layer);
			}
			if (App.unreadFacebookCount > 0)
			{
				m_facebookBadge = InstantiateGui<Widget_Badge>(_BageWidget);
				if (m_facebookBadge)
					m_facebookBadge.Init(App.unreadFacebookCount, _FacebookNumberPos, ui.UI.screenRect, m_layer);
			}
			int changesCount = Widget_Ranks.GetChangesCount();
			if (changesCount > 0)
			{
				Widget_Badge badge = InstantiateGui<Widget_Badge>(_BageWidget);
				if (badge)
					badge.Init(changesCount, _SocialNumberPos, ui.UI.screenRect, m_layer);
			}
		}

		m_layer.CreateButton(_LikeButton, new ui.Event("like_mainMenuScreen"));


		Params par = param as Params;
		if (par != null)
		{
			if (par.showCloudSynkWindow && par.request != null)
				CreateCloudSynkWindow(par.request);
		}

		// The button is shown only if a prefab is set, the account's offer is a
		// SpecialOfferShopItem and currentOfferShown is true.
		if (_SpecialOfferButtonWidget && dri.App.account.currentOffer is SpecialOfferShopItem &&
			dri.App.account.currentOfferShown)
		{
			m_offer = dri.App.account.currentOffer as SpecialOfferShopItem;
			m_specialOfferButton = InstantiateGui<Widget_TimerButton>(_SpecialOfferButtonWidget);
			if (m_specialOfferButton)
				m_specialOfferButton.Init(dri.App.account.currentOfferTime, new ui.Event("specialOffer_mainMenuScreen", m_offer), _SpecialOfferButtonPos, ui.UI.screenRect, m_layer);
		}

		dr.Multiplayer.Tournament tournament = dr.Multiplayer.GetCurrentTournament();
		if (_TournamentButtonWidget && tournament)
		{
			m_tournamentButton = InstantiateGui<Widget_TimerButton>(_TournamentButtonWidget);
			// A joined tournament leads to the tournament screen, otherwise to the Events tab of
			// the social screen; either way the timer shows timeLeft while alive and
			// resultsTimeLeft afterwards.
			if (tournament.joined)
			{
				Screen_LevelTournament.Params par1 = new Screen_LevelTournament.Params();
				par1.tournament = tournament;
				m_tournamentButton.Init(tournament.alive ? tournament.timeLeft : tournament.resultsTimeLeft,
										new ui.Event("screen_levelTournament", par1), _TournamentButtonPos, ui.UI.screenRect, m_layer);
			}
			else
			{
				Screen_Social.Params par1 = new Screen_Social.Params();
				par1.showTab = Screen_Social.Tab.Events;
				m_tournamentButton.Init(tournament.alive ? tournament.timeLeft : tournament.resultsTimeLeft, new ui.Event("screen_social", par1), _TournamentButtonPos, ui.UI.screenRect, m_layer);
			}
		}

		dr.SaleManager.Sale maxDiscountItem = dr.SaleManager.GetMaxDiscountItemMM();
		if (maxDiscountItem != null && maxDiscountItem.discountBannerMini)
		{
			// The banner image comes from the sale and overwrites the value held in this inspector
			// field.
			_ButtonDiscountBanner._Button = maxDiscountItem.discountBannerMini;
			m_layer.CreateButton(_ButtonDiscountBanner, new ui.Event("showDiscount_mainMenuScreen", maxDiscountItem));
			// The "new" badge stays until the banner is clicked, because
			// showDiscount_mainMenuScreen calls SetDiscountsViewed.
			if (!dr.SaleManager.isDiscountsViewed)
			{
				m_layer.CreateImage(_NewDiscountBadge);
			}
		}
	}

	/// <summary>
	/// The layer is removed by name through the destroy callback before the base cleanup, and
	/// cleared so a second call does nothing.
	/// </summary>
	public override void ManualDestroy()
	{
		if (m_destroyLayer != null &&
			m_layer != null)
		{
			m_destroyLayer(m_layer.name);
			m_layer = null;
		}

		base.ManualDestroy();
	}

	public override void OnEvent(ui.Event e)
	{
		// Names not matched here fall through to base.OnEvent.
		switch (e.name)
		{
			case "goMap_mainMenuScreen":
				// ShowOfferWindow is called before the map event fires.
				Screen_Map.ShowOfferWindow();
				e.FireEvent(new ui.Event("screen_map"));
				break;
			case "mainMenuScreen_jalrodexPage":
				App.ResetUnreadNews();
				if (m_newsBadge) m_newsBadge.visible = false;
				pellavel.Url.Open(dr.Constants.galreNex_MobileSiteUrl);
				break;
			case "like_mainMenuScreen":
				App.ResetUnreadFacebook();
				if (m_facebookBadge) m_facebookBadge.visible = false;
				OpenjalroDexFacebookPage();
				break;
			case "specialOffer_mainMenuScreen":
				// The offer must still be the account's current offer by reference, so a click on
				// a button for a replaced offer opens nothing.
				if (e.param is SpecialOfferShopItem)
				{
					SpecialOfferShopItem offer = (e.param as SpecialOfferShopItem);
					if (offer == dri.App.account.currentOffer)
					{
						CreateSpecialOfferWindow(offer);
					}
				}
				break;
			case "close_specialOfferWindow":
				DestroyCustomWindow();
				break;

			case "showDiscount_mainMenuScreen":
				if (e.param is dr.SaleManager.Sale)
				{
					dr.SaleManager.Sale data = (dr.SaleManager.Sale)e.param;
					Screen_SpecialOffers.Params par = new Screen_SpecialOffers.Params();
					par.offer = data.offer;
					e.FireEvent(new ui.Event("screen_specialOffer", par));
					dr.SaleManager.SetDiscountsViewed();
				}
				break;
			//facebook////////////////////////////////////////
			case "login_loginToFacebookWindow":
				// The login window closes and a wait window opens; ManualUpdate then passes
				// loggedToFacebook_mainMenuScreen to ProcessFacebookLogin and closes the wait
				// window when that returns true.
				DestroyCustomWindow();
				CreateWaitWindow(WaitFor.Facebook);
				m_facebookStatus = dr.Facebook.Login();
				break;
			case "close_loginToFacebookWindow":
				DestroyCustomWindow();
				break;
			case "loggedToFacebook_mainMenuScreen":
				DestroyDialog();
				break;
			//cloud synk///////////////////////////////////////
			case "download_cloudSynkWindow":
				{
					DestroyCustomWindow();
					dr.GameServer_Azure.IRequest request = e.param as dr.GameServer_Azure.IRequest;
					// Three outcomes: no request, a request not Done or without server data, or a
					// reload attempt whose result picks the dialog.
					if (request == null)
						CreateOkDialog("error", "empty request");
					else if (request.status != dr.GameServer_Azure.RequestStatus.Done ||
						request.serverGameData == null)
						CreateOkDialog("error", "no server data");
					else
					{
						string str = request.serverGameData.data;
						dr.GameServer_Azure.GameData data = request.serverGameData;
						// Only when App.Reload accepts the server string are the connection timer
						// dropped and the server data recorded through OverrideGameData.
						if (!App.Reload(str))
							CreateOkDialog("An error occurred", "during loading");
						else
						{
							dr.GameServer_Azure.DropConnectionTimer();
							dr.GameServerHelper.OverrideGameData(data);
							CreateOkDialog("The game has been loaded.", string.Empty);
						}
					}
				}
				break;
			case "upload_cloudSynkWindow":
				{
					DestroyCustomWindow();
					dr.GameServer_Azure.IRequest request = e.param as dr.GameServer_Azure.IRequest;
					// Returning here ends OnEvent; nothing below the switch runs for this event.
					if (request == null)
					{
						CreateOkDialog("An error occurred", string.Empty);
						return;
					}
					// The local account is saved before OverrideGameData, and only a non-null
					// request opens the wait window that ManualUpdate polls.
					dri.App.account.Save();
					dr.GameServer_Azure.DropConnectionTimer();
					m_uploadRequest = dr.GameServerHelper.OverrideGameData(request.serverGameData);
					if (m_uploadRequest != null)
						CreateWaitWindow(WaitFor.UploadGameData);
				}
				break;
			case "thanks_giftWindow":
				DestroyCustomWindow();
				break;
			default: base.OnEvent(e); break;
		}
	}

	void CreateSpecialOfferWindow(SpecialOfferShopItem offer)
	{
		if (!_SpecialOfferWindow)
			return;

		Window_SpecialOffer window = InstantiateGui<Window_SpecialOffer>(_SpecialOfferWindow);
		if (!window)
			return;

		System.TimeSpan offerTimeLeft = dri.App.account.currentOfferTime;

		window.Init(offer, offerTimeLeft, m_createLayer, m_destroyLayer);

		SetCustomWindow(window);
	}

	void CreateWaitWindow(WaitFor waitFor)
	{
		// While an operation is pending a second wait window is not created and the first state is
		// kept.
		if (m_waitFor != WaitFor.None)
			return;

		CreateWaitWindow();
		m_waitFor = waitFor;
	}

	/// <summary>
	/// Clearing m_waitFor here resets the state on every path that closes the wait window.
	/// </summary>
	protected override void DestroyWaitWindow()
	{
		m_waitFor = WaitFor.None;

		base.DestroyWaitWindow();
	}

	void CreateLoginToFacebookWindow()
	{
		if (!_LoginToFacebookWindow)
			return;

		Window_LoginToFacebook window = InstantiateGui<Window_LoginToFacebook>(_LoginToFacebookWindow);
		if (!window)
			return;

		window.Init(m_createLayer, m_destroyLayer);

		SetCustomWindow(window);
	}

	#endregion

	public override void ManualUpdate()
	{
		base.ManualUpdate();

		// The launch ad is tried on each update while showAds holds; once ShowAppLaunch returns
		// true, DropShowAds is called.
		if (showAds)
		{
			if (pellavel.ads.AdManager.ShowAppLaunch())
				DropShowAds();
		}

		if (m_specialOfferButton)
		{
			m_specialOfferButton.ManualUpdate();
			// If the account's offer was replaced or cleared, the button and its offer reference
			// are removed.
			if ((dri.App.account.currentOffer != m_offer))
			{
				Destroy(m_specialOfferButton.gameObject);
				m_specialOfferButton = null;
				m_offer = null;
			}
		}

		if (m_tournamentButton)
			m_tournamentButton.ManualUpdate();

		// The cloud sync prompt takes priority; the Facebook prompt is checked only when no window
		// is open and no other save version is reported.
		if (!anyWindowPresent &&
			dr.GameServerHelper.NewestOrOtherVersionExist() != null)
		{
			CreateCloudSynkWindow(dr.GameServerHelper.NewestOrOtherVersionExist());
		}
		else if (!anyWindowPresent &&
				!dr.Facebook.connected)
		{
			dr.Account.LocalSettings localSettings = dri.App.account.localSettings;

			// The login prompt is offered only while the player still has the name "Player".
			if (App.scores.playerName.firstName == "Player")
			{
				// Zero means never prompted; otherwise at least ten sessions must pass, e.g. last
				// prompted at session 5, next at session 15 or later.
				if (localSettings.facebookPromptSessionNumber == 0 ||
					localSettings.facebookPromptSessionNumber + 10 <= localSettings.sessionNumber)
				{
					CreateLoginToFacebookWindow();

					localSettings.facebookPromptSessionNumber = localSettings.sessionNumber;
					// The settings are written back and saved, so the next ten-session interval
					// counts from this session.
					dri.App.account.localSettings = localSettings;
					dri.App.account.SaveLocalSettings();
				}
			}
		}

		// Polled on each update until the pending operation finishes.
		switch (m_waitFor)
		{
			case WaitFor.Facebook:
				if (ProcessFacebookLogin(new ui.Event("loggedToFacebook_mainMenuScreen")))
					DestroyWaitWindow();
				break;
			case WaitFor.UploadGameData:
				// With no request to poll, the wait ends at once with an error dialog.
				if (m_uploadRequest == null)
				{
					DestroyWaitWindow();
					CreateOkDialog("An error occurred", string.Empty);
				}
				else
					switch (m_uploadRequest.status)
					{
						case dr.GameServer_Azure.RequestStatus.Done:
							DestroyWaitWindow();
							m_uploadRequest = null;
							CreateOkDialog("Game data has been sucsessefully", "uploaded to server.");
							break;
						case dr.GameServer_Azure.RequestStatus.Error:
							DestroyWaitWindow();
							string error = m_uploadRequest.error;
							m_uploadRequest = null;
							CreateOkDialog("An error occurred", error);
							break;
						// Pending requests wait until waitTime reaches
						// Constants.waitUploadGameData; after that the request is dropped and a
						// timeout dialog is shown.
						default:
							if (waitTime < dr.Constants.waitUploadGameData)
							{
								break;
							}
							DestroyWaitWindow();
							m_uploadRequest = null;
							CreateOkDialog("Timeout expired", "Check your internet connection");
							break;
					}
				break;
		}
	}
}
