/*
 * Runs the windows that sit over one screen, and the checks that open windows or other screens.
 * The owner calls Init with the layer delegates, then ManualUpdate every frame, then ManualDestroy
 * at the end; OnDestroy runs ManualDestroy as well. Every window and dialog made later gets the
 * same delegates. Each of the three slots holds at most one window: a new dialog destroys the old
 * dialog, and a new custom window destroys the old custom window. Windows are Screens themselves,
 * so a custom window can hold its own dialog, and both the back button and events pass down into
 * it.
 */
using UnityEngine;

namespace ui
{
	//------------------------------------------------------------------------------------------
	// base of every menu/HUD screen and of ui.Window: keeps the layer delegates the owner
	// (DR_Menu, HUD_Swipe or a parent screen) gives it, one dialog, one custom window and
	// one wait window on top of the screen, and the ready-made dialogs and windows.
	// Events of the screen's layers come back through OnEvent; the custom window gets them too.
	// Window prefabs no screen field names are loaded from Resources "Windows/<class name>".
	//------------------------------------------------------------------------------------------
	public class Screen : MonoBehaviour
	{
		/// <summary>
		/// Handed on to every window the screen makes, so windows create their layers through the
		/// same owner. The render layer defaults to Layer0.
		/// </summary>
		public delegate Layer CreateLayer(string name, Renderer2D.RenderLayer renderLayer = Renderer2D.RenderLayer.Layer0);
		public delegate void DestroyLayer(string name);

		private const string windowsPath = "Windows/";
		private const string jalroDexFacebookPageUrl = "https://facebook.example/jalrodex";	// placeholder: the page address is not in the code

		protected CreateLayer m_createLayer = null;
		protected DestroyLayer m_destroyLayer = null;

		/// <summary>
		/// Polled and cleared by ProcessFacebookLogin; null means no login is being waited for.
		/// </summary>
		protected dr.Facebook.ActionStatus m_facebookStatus = null;

		private Window m_dialog = null;
		private Window m_customWindow = null;
		private Window m_waitWindow = null;
		/// <summary>
		/// realtimeSinceStartup ignores Time.timeScale, so waitTime keeps counting while timeScale
		/// is zero.
		/// </summary>
		private float m_waitStartTime = 0.0f;
		/// <summary>
		/// Starts true, and only DropShowAds changes it, to false.
		/// </summary>
		private bool m_showAds = true;

		//------------------------------------------------------------------------------------------
		public virtual void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
		{
			m_createLayer = createLayer;
			m_destroyLayer = destroyLayer;
		}

		//------------------------------------------------------------------------------------------
		// the owner destroys the previous screen once the new one is displayed
		//------------------------------------------------------------------------------------------
		public virtual bool displayed
		{
			get { return true; }
		}

		//------------------------------------------------------------------------------------------
		public virtual void ManualUpdate()
		{
			// Windows are updated in the order wait, dialog, custom window. A derived screen that
			// overrides ManualUpdate must call this to keep the windows updating and the back
			// button working.
			if (m_waitWindow)
				m_waitWindow.ManualUpdate();

			if (m_dialog)
				m_dialog.ManualUpdate();

			if (m_customWindow)
				m_customWindow.ManualUpdate();

			// back button: the top window or dialog closes first, then the screen's own action
			if (!(this is Window) && App.backButtonPressed)
			{
				// Only a screen that is not a window reads the back button. It reaches the open
				// windows through CloseTopWindow, so a window's own ManualUpdate does not handle
				// the same press a second time.
				if (!CloseTopWindow())
					OnBackButton();
			}
		}

		//------------------------------------------------------------------------------------------
		public virtual void ManualDestroy()
		{
			// Also runs from OnDestroy, so it may run twice. DestroyWindow clears each slot, so
			// the second pass does nothing.
			DestroyWindow(ref m_waitWindow);
			DestroyWindow(ref m_dialog);
			DestroyWindow(ref m_customWindow);
		}

		//------------------------------------------------------------------------------------------
		public virtual void OnEvent(Event e)
		{
			if (e == null)
				return;

			// The names handled here return without reaching the custom window. All other events,
			// and a destroyDialog_baseScreen meant for another screen, are passed on to it.
			switch (e.name)
			{
			case "closeThisWindow":
				{
					Window window = e.param as Window;
					if (window)
						window.CloseWindow();
				}
				return;

			case "destroyDialog_baseScreen":
				// The param tells whose dialog is meant. A custom window's dialog sends the window
				// itself, so the event falls through to m_customWindow, which is a Screen and
				// closes its own dialog.
				if (e.param == (object)this)
				{
					DestroyDialog();
					return;
				}
				break;

			case "destroyCustomWindow_baseScreen":
				DestroyCustomWindow();
				return;

			case "chargeEnergy":
				CreateEnergyChargeWindow();
				return;

			case "open_shop":
				{
					// param is the screen that showed the not enough coins or cash dialog. Its
					// dialog goes first, then a screen_shop event asks for the shop on the Bank
					// tab.
					Screen owner = e.param as Screen;
					if (owner)
						owner.DestroyDialog();

					Screen_Shop.Params p = new Screen_Shop.Params();
					p.tab = Screen_Shop.Tab.Bank;
					e.FireEvent(new Event("screen_shop", p));
				}
				return;
			}

			if (m_customWindow)
				m_customWindow.OnEvent(e);
		}

		//------------------------------------------------------------------------------------------
		// returns true when the back button was used
		//------------------------------------------------------------------------------------------
		protected virtual bool OnBackButton()
		{
			return false;
		}

		//------------------------------------------------------------------------------------------
		private bool CloseTopWindow()
		{
			// While the wait window is open, the back press is used up but nothing closes.
			if (m_waitWindow)
				return true;

			if (m_dialog)
			{
				// The dialog is closed through CloseWindow rather than destroyed here.
				m_dialog.CloseWindow();
				return true;
			}

			if (m_customWindow)
			{
				// The custom window first closes its own top window; only when it has none does it
				// close itself. The cast to Screen lets this private method be called on it.
				if (!((Screen)m_customWindow).CloseTopWindow())
					m_customWindow.CloseWindow();
				return true;
			}

			return false;
		}

		//------------------------------------------------------------------------------------------
		// helpers
		//------------------------------------------------------------------------------------------
		protected T InstantiateGui<T>(T prefab) where T : MonoBehaviour
		{
			if (!prefab)
				return null;

			T obj = Instantiate(prefab) as T;
			if (!obj)
				return null;

			// Parenting to the screen means that destroying the screen's GameObject takes its
			// windows with it.
			obj.transform.parent = transform;

			return obj;
		}

		//------------------------------------------------------------------------------------------
		protected void CreateTexts(StaticText.InspectorParams[] texts, Layer layer)
		{
			if (texts == null || layer == null)
				return;

			// Null entries are skipped, as with the images and groups below.
			foreach (StaticText.InspectorParams p in texts)
			{
				if (p != null)
					layer.CreateText(p);
			}
		}

		//------------------------------------------------------------------------------------------
		protected void CreateImages(Image.InspectorParams2[] images, Layer layer)
		{
			if (images == null || layer == null)
				return;

			foreach (Image.InspectorParams2 p in images)
			{
				if (p != null)
					layer.CreateImage(p);
			}
		}

		//------------------------------------------------------------------------------------------
		protected void CreateImageGroups(UI_ImageGroup[] groups, Layer layer)
		{
			if (groups == null || layer == null)
				return;

			foreach (UI_ImageGroup g in groups)
			{
				if (!g)
					continue;

				CreateImages(g._Images, layer);
			}
		}

		//------------------------------------------------------------------------------------------
		private T CreateWindow<T>() where T : Window
		{
			// For Window_RateUs this loads Windows/Window_RateUs. A missing prefab, or one without
			// a T component, gives null, and the caller then returns without filling a slot.
			GameObject prefab = Resources.Load(windowsPath + typeof(T).Name) as GameObject;
			if (!prefab)
			{
				Debug.LogWarning("ui.Screen: no window prefab " + windowsPath + typeof(T).Name);
				return null;
			}

			return InstantiateGui<T>(prefab.GetComponent<T>());
		}

		//------------------------------------------------------------------------------------------
		private void DestroyWindow(ref Window window)
		{
			// The Unity null test also catches a window that was already destroyed; the slot is
			// cleared either way.
			if (!window)
			{
				window = null;
				return;
			}

			// ManualDestroy runs before the GameObject is destroyed, and the window's own
			// OnDestroy runs it again.
			window.ManualDestroy();
			Destroy(window.gameObject);
			window = null;
		}

		//------------------------------------------------------------------------------------------
		private void OnDestroy()
		{
			ManualDestroy();
		}

		//------------------------------------------------------------------------------------------
		// dialogs
		//------------------------------------------------------------------------------------------
		protected bool dialogPresent
		{
			get { return m_dialog != null; }
		}

		//------------------------------------------------------------------------------------------
		protected void CreateOkDialog(string text1)
		{
			CreateOkDialog(text1, string.Empty, null);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateOkDialog(string text1, string text2)
		{
			CreateOkDialog(text1, text2, null);
		}

		//------------------------------------------------------------------------------------------
		// without an event the ok button just closes the dialog
		//------------------------------------------------------------------------------------------
		protected void CreateOkDialog(string text1, string text2, Event okEvent)
		{
			// The old dialog goes first, so a failed load leaves no dialog open.
			DestroyDialog();

			Window_Dialog_Ok dialog = CreateWindow<Window_Dialog_Ok>();
			if (!dialog)
				return;

			if (okEvent == null)
				okEvent = new Event("destroyDialog_baseScreen", this);

			dialog.Init(text1, text2, okEvent, m_createLayer, m_destroyLayer);
			m_dialog = dialog;
		}

		//------------------------------------------------------------------------------------------
		protected void CreateYesNoDialog(string text1, string text2, Event yesEvent)
		{
			CreateYesNoDialog(text1, text2, yesEvent, null);
		}

		//------------------------------------------------------------------------------------------
		// without a no event the no button just closes the dialog
		//------------------------------------------------------------------------------------------
		protected void CreateYesNoDialog(string text1, string text2, Event yesEvent, Event noEvent)
		{
			DestroyDialog();

			Window_Dialog_YesNo dialog = CreateWindow<Window_Dialog_YesNo>();
			if (!dialog)
				return;

			if (noEvent == null)
				noEvent = new Event("destroyDialog_baseScreen", this);

			dialog.Init(text1, text2, yesEvent, noEvent, m_createLayer, m_destroyLayer);
			m_dialog = dialog;
		}

		//------------------------------------------------------------------------------------------
		protected void DestroyDialog()
		{
			DestroyWindow(ref m_dialog);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateNoEnergyDialog()
		{
			// Yes fires chargeEnergy, which OnEvent turns into the energy charge window.
			CreateYesNoDialog("You have no energy.", "Would you like to charge it?", new Event("chargeEnergy"));
		}

		//------------------------------------------------------------------------------------------
		protected void CreateNoEnoughCoinsDialog()
		{
			// This screen is the param, so the open_shop handler can close this dialog before the
			// shop opens.
			CreateYesNoDialog("You do not have enough coins.", "Would you like to buy some?", new Event("open_shop", this));
		}

		//------------------------------------------------------------------------------------------
		protected void CreateNoEnoughCashDialog()
		{
			CreateYesNoDialog("You do not have enough cash.", "Would you like to buy some?", new Event("open_shop", this));
		}

		//------------------------------------------------------------------------------------------
		protected void CreateInAppDisabledDialog()
		{
			CreateOkDialog("In-app purchases are disabled.", "Please check your device settings.");
		}

		//------------------------------------------------------------------------------------------
		protected void CreateTimeoutDialog()
		{
			CreateOkDialog("Timeout expired", "Check your internet connection");
		}

		//------------------------------------------------------------------------------------------
		protected void CreateUnlockedLocationDialog(string location, Event okEvent)
		{
			CreateOkDialog("New location unlocked:", location, okEvent);
		}

		//------------------------------------------------------------------------------------------
		// the reward itself is given by the caller (RewardManager, Screen_Social)
		//------------------------------------------------------------------------------------------
		protected void CreateRewardCashDialog(Event okEvent)
		{
			CreateOkDialog("You received " + dr.GlobalParams.SOCIAL_REWARD_CASH + " cash", string.Empty, okEvent);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateRewardCoinsDialog(Event okEvent)
		{
			CreateOkDialog("You received " + dr.GlobalParams.SOCIAL_REWARD_COINS + " zombie coins", string.Empty, okEvent);
		}

		//------------------------------------------------------------------------------------------
		// wait window
		//------------------------------------------------------------------------------------------
		protected bool waitWindowPresent
		{
			get { return m_waitWindow != null; }
		}

		//------------------------------------------------------------------------------------------
		// seconds since the wait window was created
		//------------------------------------------------------------------------------------------
		protected float waitTime
		{
			// Zero when no wait window is open.
			get { return m_waitWindow ? Time.realtimeSinceStartup - m_waitStartTime : 0.0f; }
		}

		//------------------------------------------------------------------------------------------
		protected void CreateWaitWindow()
		{
			// A second call keeps the open window and its start time.
			if (m_waitWindow)
				return;

			Window_Loading window = CreateWindow<Window_Loading>();
			if (!window)
				return;

			window.Init(m_createLayer, m_destroyLayer, null);
			m_waitWindow = window;
			m_waitStartTime = Time.realtimeSinceStartup;
		}

		//------------------------------------------------------------------------------------------
		protected virtual void DestroyWaitWindow()
		{
			DestroyWindow(ref m_waitWindow);
		}

		//------------------------------------------------------------------------------------------
		// custom window
		//------------------------------------------------------------------------------------------
		protected bool customWindowPresent
		{
			get { return m_customWindow != null; }
		}

		//------------------------------------------------------------------------------------------
		protected Window customWindow
		{
			get { return m_customWindow; }
		}

		//------------------------------------------------------------------------------------------
		protected bool anyWindowPresent
		{
			get { return dialogPresent || customWindowPresent || waitWindowPresent; }
		}

		//------------------------------------------------------------------------------------------
		// the window replaces the current custom window
		//------------------------------------------------------------------------------------------
		protected void SetCustomWindow(Window window)
		{
			// Setting the window already held does nothing, so that window is not destroyed.
			if (window == m_customWindow)
				return;

			DestroyCustomWindow();
			m_customWindow = window;
		}

		//------------------------------------------------------------------------------------------
		protected void DestroyCustomWindow()
		{
			DestroyWindow(ref m_customWindow);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateEnergyChargeWindow()
		{
			// Opened from the yes of the no energy dialog, so that dialog is destroyed along with
			// any custom window.
			DestroyDialog();
			DestroyCustomWindow();

			Window_EnergyCharge window = CreateWindow<Window_EnergyCharge>();
			if (!window)
				return;

			window.Init(m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateWatchForRewardWindow(dr.ShopItemBase item, pellavel.ads.VideoReward type, string closeEventName)
		{
			// The old window is destroyed before loading, so a failed load leaves the slot empty.
			// SetCustomWindow then finds nothing left to destroy; the other creators below work
			// the same way.
			DestroyCustomWindow();

			Window_WatchForReward window = CreateWindow<Window_WatchForReward>();
			if (!window)
				return;

			window.Init(item, type, closeEventName, m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		// without a close event the window just closes
		//------------------------------------------------------------------------------------------
		protected void CreateInviteFriendsWindow(Event closeEvent)
		{
			DestroyCustomWindow();

			Window_InviteFriends window = CreateWindow<Window_InviteFriends>();
			if (!window)
				return;

			// destroyCustomWindow_baseScreen is handled in OnEvent without a param check.
			if (closeEvent == null)
				closeEvent = new Event("destroyCustomWindow_baseScreen");

			window.Init(closeEvent, m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateGooglePlayWindow(Event closeEvent)
		{
			DestroyCustomWindow();

			Window_GooglePlay window = CreateWindow<Window_GooglePlay>();
			if (!window)
				return;

			if (closeEvent == null)
				closeEvent = new Event("destroyCustomWindow_baseScreen");

			window.Init(closeEvent, m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateRateUsWindow()
		{
			DestroyCustomWindow();

			Window_RateUs window = CreateWindow<Window_RateUs>();
			if (!window)
				return;

			window.Init(m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateCloudSynkWindow(dr.GameServer_Azure.IRequest request)
		{
			DestroyCustomWindow();

			Window_CloudSync window = CreateWindow<Window_CloudSync>();
			if (!window)
				return;

			window.Init(request, m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateBuyOrDieWindow(dr.ShopItemBase weapon, dr.ShopItemBase suit)
		{
			DestroyCustomWindow();

			Window_BuyOrDie window = CreateWindow<Window_BuyOrDie>();
			if (!window)
				return;

			window.Init(m_createLayer, m_destroyLayer, weapon, suit);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		protected void CreateBuyOrUpgradeWindow()
		{
			DestroyCustomWindow();

			Window_BuyOrUpgrade window = CreateWindow<Window_BuyOrUpgrade>();
			if (!window)
				return;

			window.Init(m_createLayer, m_destroyLayer);
			SetCustomWindow(window);
		}

		//------------------------------------------------------------------------------------------
		// the tap to turn info is shown once, after the tutorial, while tap mode is on
		//------------------------------------------------------------------------------------------
		protected bool CheckedCreateTapToTurnInfoWindow()
		{
			// Nothing is shown over an open custom window, in swipe mode, or before the tutorial
			// has been shown.
			if (customWindowPresent)
				return false;

			dr.Account.Settings settings = dri.App.account.settings;
			if (settings.swipeToTurn || !settings.tutorialShown)
				return false;

			dr.PlayerPreferences.Prefs prefs = dri.App.prefs.GetPrefs("screen");
			if (prefs.GetBool("tapToTurnInfoShown"))
				return false;

			Window_TapToTurnInfo window = CreateWindow<Window_TapToTurnInfo>();
			if (!window)
				return false;

			window.Init(m_createLayer, m_destroyLayer);
			SetCustomWindow(window);

			// The flag is stored only after the window was made, so a failed load lets a later
			// call try again.
			prefs.SetBool(true, "tapToTurnInfoShown");
			dri.App.prefs.Save();
			return true;
		}

		//------------------------------------------------------------------------------------------
		// what must break in on the current screen: a newer game version in the cloud (main menu
		// asks what to keep), a product the server says was bought (the shop hands it out),
		// the results of a finished tournament. Returns true when something was shown.
		//------------------------------------------------------------------------------------------
		protected bool CheckAndShowBreakingScreenAndWindows()
		{
			// Runs only with no window open, and stops at the first thing found, in the order
			// cloud version, new product, tournament results.
			if (anyWindowPresent)
				return false;

			if (CheckAndShowNewCloudVersion())
				return true;

			dr.GameServer_Azure.Product product = dr.GameServerHelper.NewProductExist();
			if (product)
			{
				// The product is removed before the shop loads, so it is reported only once.
				dr.GameServerHelper.RemoveNewProduct(product);

				Screen_Shop.Params p = new Screen_Shop.Params();
				p.tab = Screen_Shop.Tab.Bank;
				p.newProduct = product;
				App.LoadMainMenu(DR_Menu.MenuScreen.Shop, p, false);
				return true;
			}

			dr.Multiplayer.Tournament tournament = dr.Multiplayer.GetCurrentTournament();
			// Results show only for a tournament the player joined that has a final prize.
			if (tournament && tournament.joined && tournament.finalPrize)
			{
				Window_TournamentResults window = CreateWindow<Window_TournamentResults>();
				if (window)
				{
					window.Init(tournament, m_createLayer, m_destroyLayer);
					SetCustomWindow(window);
					return true;
				}
			}

			return false;
		}

		//------------------------------------------------------------------------------------------
		protected bool CheckAndShowNewCloudVersion()
		{
			dr.GameServer_Azure.IRequest request = dr.GameServerHelper.NewestOrOtherVersionExist();
			if (request == null)
				return false;

			// The main menu opens the cloud sync window from these params.
			Screen_MainMenu.Params p = new Screen_MainMenu.Params();
			p.showCloudSynkWindow = true;
			p.request = request;
			App.LoadMainMenu(DR_Menu.MenuScreen.Main, p, false);
			return true;
		}

		//------------------------------------------------------------------------------------------
		// a weapon upgrade that finished while the player was away
		//------------------------------------------------------------------------------------------
		protected void CheckFinishedWeaponUpgrade()
		{
			if (anyWindowPresent)
				return;

			dr.Account.CurrentWeaponUpgrade upgrade = dri.App.account.lastFinishedWeaponUpgrade;
			if (upgrade == null)
				return;

			// Cleared before the dialog so it shows only once. A weapon that is not found leaves
			// the second line empty.
			dri.App.account.ClearLastFinishedWeaponUpgrade();

			dr.ShopItemBase weapon = dr.ShopHelpers.GetItem(upgrade.weaponUID);
			CreateOkDialog("Weapon upgrade is complete", weapon ? weapon.title : string.Empty);
		}

		//------------------------------------------------------------------------------------------
		// facebook
		//------------------------------------------------------------------------------------------
		// waits for m_facebookStatus (set by the screen from dr.Facebook.Login());
		// returns true when the login is over, logged in: ok dialog firing loggedEvent
		//------------------------------------------------------------------------------------------
		protected bool ProcessFacebookLogin(Event loggedEvent)
		{
			// No status means nothing to wait for, which counts as over.
			if (m_facebookStatus == null)
				return true;

			switch (m_facebookStatus.status)
			{
			case dr.Facebook.ActionStatus.Status.Processing:
				// Still running: the caller must call again later.
				return false;

			case dr.Facebook.ActionStatus.Status.Done:
				CreateOkDialog("You are logged into Facebook", string.Empty, loggedEvent);
				break;

			case dr.Facebook.ActionStatus.Status.Cancelled:
				// A cancelled login ends quietly, with no dialog.
				break;

			default:
				// Any other status shows the failure together with the error message.
				CreateOkDialog("Facebook login failed", m_facebookStatus.errorMessage);
				break;
			}

			// Clearing the status ends the wait, so later calls return true at once.
			m_facebookStatus = null;
			return true;
		}

		//------------------------------------------------------------------------------------------
		protected void OpenjalroDexFacebookPage()
		{
			pellavel.Url.Open(jalroDexFacebookPageUrl);
		}

		//------------------------------------------------------------------------------------------
		// ads: a screen shows at most one interstitial
		//------------------------------------------------------------------------------------------
		protected bool showAds
		{
			get { return m_showAds; }
		}

		//------------------------------------------------------------------------------------------
		protected void DropShowAds()
		{
			// Nothing here sets it back to true.
			m_showAds = false;
		}
	}
}
