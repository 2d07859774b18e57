/// <summary>
/// Offers a shop item in exchange for watching a rewarded video of the given type. The watch button
/// checks availability, starts the video and shows a wait window. ManualUpdate then keeps the wait
/// window up until the ad manager reports that playback has ended. On every update it checks for a
/// pending reward of this type, grants the item, saves, drops the reward and shows an OK dialog.
/// The caller's close event name is used both for closing the window and for the dialogs.
/// </summary>
public class Window_WatchForReward : ui.Window
{
	//------------------------
	// new params
	//------------------------

	public			ui.Image.InspectorParams2			_Background;
	
	public			ui.TextButton.InspectorParams2		_ButtonWatch;
	public			ui.TextButton.InspectorParams2		_ButtonClose;
	
	public			ui.StaticText.InspectorParams		_RewardTitle;
	public			ui.InspectorPos						_RewardImagePos;
	
	public			ui.Image.InspectorParams2[]			_Images;
	public 			ui.StaticText.InspectorParams[]		_Texts;

	//------------------------
	// private variables
	//------------------------
	
	private	bool			m_onVideo = false;

	private dr.ShopItemBase m_item;
	private pellavel.ads.VideoReward m_type;

	private ui.Layer	m_layer = null;
	/// <summary>
	/// Caller-supplied event name shared by CloseWindow and both OK dialogs.
	/// </summary>
	private string		m_closeEventName = string.Empty;

	public override void CloseWindow()
	{
		m_layer.FireEvent(new ui.Event(m_closeEventName));
	}

	public void Init(dr.ShopItemBase item, pellavel.ads.VideoReward type, string closeEventName, ui.Screen.CreateLayer createLayer, ui.Screen.DestroyLayer destroyLayer)
	{
		if(createLayer == null)
			return;

		m_item = item;
		m_type = type;

		m_closeEventName = closeEventName;

		InitWindow(createLayer, destroyLayer);
		m_layer = createLayer("watchForReward_window", Renderer2D.RenderLayer.Layer2);
		if(m_layer == null)
			return;
		
		m_layer.opaque = true;
		m_layer.SetOrder(10);

		CreateImage(_Background, m_layer);
		CreateImages(_Images, m_layer);
		CreateTexts(_Texts, m_layer);
		CreateButton(_ButtonWatch, new ui.Event("watch_watchForRewardWindow"), m_layer);
		CreateCloseButton(_ButtonClose, m_layer);

		// With no item, the icon and title are simply left out.
		if(item)
		{
			CreateImage(item.shopIcon, _RewardImagePos, m_layer);
			CreateText(item.title, _RewardTitle, m_layer);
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
		case "watch_watchForRewardWindow":
			{
				// When no video is available, the OK dialog leads to the caller's close event and
				// nothing is played.
				if(!pellavel.ads.AdManager.IsVideoAvailable(m_type))
				{
					CreateOkDialog("There are no videos available right now.", "Please check back again soon.", new ui.Event(m_closeEventName));
					break;
				}
				
				// The wait window and m_onVideo are set only if the video actually started.
				if(pellavel.ads.AdManager.ShowRewardedVideo(m_type))
				{
					CreateWaitWindow();
					m_onVideo = true;
				}

				break;
			}

		default:
			break;
		}
	}

	public override void ManualUpdate()
	{
		if(m_onVideo)
		{
			// While playback continues, the reward check below is skipped.
			if(pellavel.ads.AdManager.onVideo)
				return;
			
			DestroyWaitWindow();
			
			m_onVideo = false;
		}
		
		// This check runs on every update, not just after a video started here. Dropping the
		// reward after granting stops the item being added again on the next frame.
		if(pellavel.ads.AdManager.GetVideoReward(m_type) > 0)
		{
			dri.App.account.AddShopItem(m_item);
			dri.App.account.Save();
			pellavel.ads.AdManager.DropVideoReward(m_type);

			// This close event carries true as its param, unlike the one sent from CloseWindow.
			CreateOkDialog("You received "+m_item.title, string.Empty,  new ui.Event(m_closeEventName, true));
		}
	}
}
