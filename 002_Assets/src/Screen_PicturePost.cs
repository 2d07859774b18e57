/*
 * Runs a sharing screen that lays out one or more post widgets side by side in a horizontally
 * scrolling layer, with page dots under them and left/right buttons when there is more than one.
 * Pressing post starts a coroutine that copies the first widget's on-screen pixels into a texture
 * and hands it to a ShareProcessor. The result comes back as a ShareProcessor event, which
 * ManualUpdate polls each frame to replace the wait window with a dialog and to grant the share
 * reward the first time. Init must receive a Params object or no UI is built, and the layers
 * CreateUI makes are released by name in ManualDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ui;
using dr;
using Screen = ui.Screen;
using Event = ui.Event;

public class Screen_PicturePost : Screen
{
    /// <summary>
    /// Passed as Init's param object; it carries the text to post, the widgets to show, where to go
    /// afterwards and which share path to use.
    /// </summary>
    public class Params
    {
        public string message = "";
        public List<WidgetParams> widgets = new List<WidgetParams>();

        public class WidgetParams
        {
            public Widget_Post widget = null;
            /// <summary>
            /// Forwarded unchanged as the first argument of Widget_Post.Init, so its expected type
            /// depends on the widget prefab.
            /// </summary>
            public object widgetParam = null;
        }

        /// <summary>
        /// Name of the event Return queues on the main layer, with returnScreenParams as that
        /// event's parameter; used by both the back button and cancel.
        /// </summary>
        public string returnScreen = "";
        public object returnScreenParams = null;
        public ShareType shareType = ShareType.Facebook;
        public int shareReward = 0;

        public enum ShareType
        {
            Facebook,
            Twitter,
            IOS
        }
    }

    // Inspector
    public Image.InspectorParams2 _Background;
    public TextButton.InspectorParams2 _ButtonPost;
    public TextButton.InspectorParams2 _ButtonCancel;
    public TextButton.InspectorParams2 _ButtonListLeft;
    public TextButton.InspectorParams2 _ButtonListRight;
    public InspectorPos _PostWidgetPos;
    public DRStyle_Image _Dot;
    public DRStyle_Image _DotVisible;
    public InspectorPos _DotPos;
    public int _DotStep;
    public Image.InspectorParams2 _FacebookIcon;
    public Image.InspectorParams2 _TwitterIcon;
    public Image.InspectorParams2 _RewardShare;
    public UI_ImageGroup[] _ImageGroups;
    public StaticText.InspectorParams[] _Texts;

    private Params m_params;
    private List<Widget_Post> m_postWidgets;

    /// <summary>
    /// Holds one dot image fewer than there are widgets; the highlighted page uses m_currentDot,
    /// and these fill every other slot.
    /// </summary>
    private List<Image> m_invisibleDots;
    private Image m_currentDot;
    /// <summary>
    /// Page the dots were last laid out for; -1 forces the first UpdateDots call to lay them out.
    /// </summary>
    private int m_currentDotsPage;

    private ShareProcessor m_shareProcessor;

    // UI
    private Layer m_layer;
    private Layer m_widgetsLayer;
    private LayerScroller m_widgetsLayerScroller;
    private Layer m_listButtonsLayer;


    protected override bool OnBackButton()
    {
        Return();
        return true;
    }

    public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
    {
        // Created before the createLayer check because ManualUpdate calls into the processor
        // unconditionally, even when Init returns early.
        m_shareProcessor = new ShareProcessor();
        m_invisibleDots = new List<Image>();
	    m_currentDotsPage = -1;
	    
        if (createLayer == null)
            return;
        base.Init(createLayer, destroyLayer, param);

	    // A param that is not a Params leaves m_params null, and the screen stays without UI.
	    m_params = param as Params;
        if (m_params == null)
            return;

        CreateUI();
    }

    public override void ManualDestroy()
    {
        // Stops a pending capture coroutine so it does not read widget rects after the layers
        // below are destroyed.
        StopAllCoroutines();

        if (m_destroyLayer != null)
        {
            if (m_layer != null)
            {
                m_destroyLayer(m_layer.name);
                m_layer = null;
            }
            if (m_widgetsLayer != null)
            {
                m_destroyLayer(m_widgetsLayer.name);
                m_widgetsLayer = null;
            }
	        if (m_listButtonsLayer != null)
	        {
		        m_destroyLayer(m_listButtonsLayer.name);
		        m_listButtonsLayer = null;
	        }
        }
        base.ManualDestroy();
    }

    public override void OnEvent(Event e)
    {
        switch (e.name)
        {
            case "post_picturePostScreen":
	            // Capture runs as a coroutine because it must wait for the end of the frame and
	            // for any scrolling to finish.
	            StartCoroutine(PostScreenFacebook());
                break;
	        case "listLeft_picturePostScreen":
		        if (m_widgetsLayerScroller != null)
			        m_widgetsLayerScroller.List(false);
		        break;
	        case "listRight_picturePostScreen":
		        if (m_widgetsLayerScroller != null)
			        m_widgetsLayerScroller.List(true);
		        break;
            case "close_picturePostScreen":
                Return();
                break;
            default:
                base.OnEvent(e);
                break;
        }
    }

    public override void ManualUpdate()
    {
        base.ManualUpdate();
        m_shareProcessor.ManuaUpdate();
        // Every widget receives the same scroller offset; they stay apart because each was placed
        // one screen width further right in CreateUI.
        if (m_postWidgets != null && m_postWidgets.Count > 0)
        {
            int widgetX, widgetY;
            m_widgetsLayerScroller.GetXY(out widgetX, out widgetY);
            foreach (Widget_Post postWidget in m_postWidgets)
            {
                postWidget.SetXY(widgetX, widgetY);
                postWidget.ManualUpdate();
            }   
        }

        if (m_widgetsLayerScroller != null)
	        m_widgetsLayerScroller.ManualUpdate();
        // Cheap when nothing changed: UpdateDots returns early unless the scroller's page differs
        // from the last one laid out.
        UpdateDots();

        ShareProcessor.Event e = m_shareProcessor.PopEvent();
	    if (e == null)
	    {
	        // With no result yet, a wait window open longer than Constants.waitPostTime is swapped
	        // for a timeout dialog.
	        if (waitWindowPresent && waitTime > Constants.waitPostTime)
		    {
		        DestroyWaitWindow();
			    CreateTimeoutDialog();
	        }
	    }

        if (e != null)
        {
            switch (e.state)
            {
                case ShareProcessor.State.PostDone:
                    DestroyWaitWindow();
	                // A first successful share marks the reward as given and shows the cash
	                // dialog, whose close event returns from this screen; later shares only get a
	                // "Shared" notice.
	                if (RewardManager.shareState == RewardManager.RewardState.Given)
	                {
		                CreateOkDialog("Shared", string.Empty);
	                }
	                else
	                {
		                RewardManager.shareState = RewardManager.RewardState.Given;
		                if (RewardManager.shareState == RewardManager.RewardState.Given)
		                {
			                CreateRewardCashDialog(new Event("close_picturePostScreen"));
		                }
	                }
                    break;
                case ShareProcessor.State.PostFailed:
                    DestroyWaitWindow();
                    CreateOkDialog("An error occurred during posting.", string.Empty);
                    break;
                case ShareProcessor.State.Timeout:
                    DestroyWaitWindow();
                    CreateOkDialog(e.message, string.Empty);
                    break;
                case ShareProcessor.State.Canceled:
                    DestroyWaitWindow();
                    break;
                case ShareProcessor.State.NoInternetConnection:
                    DestroyWaitWindow();
                    CreateOkDialog(e.message, string.Empty);
                    break;
            }
        }
    }

    private void CreateUI()
    {
	    // Guards against building the UI twice and against a missing layer factory.
	    if (m_layer != null || m_createLayer == null)
		    return;
	    m_layer = m_createLayer("facebookPicturePost_screen", Renderer2D.RenderLayer.Layer0);
	    m_listButtonsLayer = m_createLayer("facebookPicturePostWidgetButtons_screen", Renderer2D.RenderLayer.Layer2);
	    if (m_layer == null || m_listButtonsLayer == null)
		    return;

        m_layer.CreateImage(_Background);
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);
	
        m_layer.CreateButton(_ButtonPost, new Event("post_picturePostScreen"));
        m_layer.CreateButton(_ButtonCancel, new Event("close_picturePostScreen"));

	    // The reward badge appears only while the share reward has not yet been given.
	    if (RewardManager.shareState != RewardManager.RewardState.Given)
	    {
		    m_layer.CreateImage(_RewardShare);
	    }
	
        // IOS gets no platform icon here.
        switch (m_params.shareType)
        {
            case Params.ShareType.Facebook:
                m_layer.CreateImage(_FacebookIcon);
                break;
            case Params.ShareType.Twitter:
                m_layer.CreateImage(_TwitterIcon);
                break;
        }

        if (m_params.widgets.Count > 0)
        {
            m_widgetsLayer = m_createLayer("facebookPicturePostWidget_screen", Renderer2D.RenderLayer.Layer1);
            if (m_widgetsLayer != null)
            {
                m_postWidgets = new List<Widget_Post>();
                // Screen width converted into the units of the widget position's scale, so each
                // widget starts exactly one screen to the right of the previous one; for example a
                // 1280 wide screen at scale 2 gives 640 per widget. The shift is written into
                // _PostWidgetPos itself.
                int offset = (int)(UI.screenWidth / UI.GetScaleH(_PostWidgetPos._Scale));
                foreach (Params.WidgetParams widgetParam in m_params.widgets)
                {
                    if (widgetParam.widget == null)
                        continue;
                    Widget_Post widget = InstantiateGui(widgetParam.widget);
                    if (widget == null)
                        continue;
                    widget.Init(widgetParam.widgetParam, _PostWidgetPos, UI.screenRect, m_widgetsLayer);
                    m_postWidgets.Add(widget);
                    _PostWidgetPos._X += offset;
                }
	            if (m_postWidgets.Count > 0)
	            {
		            // The scroll area is one screen wide per widget and as tall as the first
		            // widget; with the step set to the screen width, each scroll page shows
		            // exactly one widget.
		            Rect rect = m_postWidgets[0].GetRect();
		            m_widgetsLayerScroller = new LayerScroller();
		            Rect layerRect = new Rect(0, 0, UI.screenWidth, rect.height);
		            Rect scrollRect = new Rect(0, 0, (UI.screenWidth * m_postWidgets.Count), rect.height);
		            m_widgetsLayerScroller.Init(scrollRect, layerRect, 0.4f, m_widgetsLayer);
		            m_widgetsLayerScroller.SetScrollStep(UI.screenWidth);
	            }
            }
        }
	
	    // List buttons go on their own layer and appear only when there is something to page to.
	    if (m_postWidgets != null && m_postWidgets.Count > 1)
	    {
		    m_listButtonsLayer.CreateButton(_ButtonListLeft, new Event("listLeft_picturePostScreen"));
		    m_listButtonsLayer.CreateButton(_ButtonListRight, new Event("listRight_picturePostScreen"));
	    }
	
        UpdateDots();
    }

	private void UpdateDots()
	{
		// Without both dot styles and a scroller no dots are drawn.
		if (_Dot == null || _DotVisible == null || m_widgetsLayerScroller == null)
			return;
		int currentDotsPage = m_widgetsLayerScroller.currentPage;
		// Skips the work when the page is unchanged or the scroller reports a page outside the
		// widget range.
		if (currentDotsPage == m_currentDotsPage || currentDotsPage < 0 || currentDotsPage >= m_postWidgets.Count)
			return;
		if (m_currentDot == null)
		{
			Image.InspectorParams2 params2 = new Image.InspectorParams2();
			params2._Image = _DotVisible;
			params2._Position = _DotPos;
			m_currentDot = m_layer.CreateImage(params2);
			if (m_currentDot == null)
				return;
		}
		int dotsCount = m_postWidgets.Count;
		int i;
		// Dot images are created once and then only repositioned on later page changes; a failed
		// create aborts without updating m_currentDotsPage, so the next frame retries.
		while (m_invisibleDots.Count < dotsCount - 1)
		{
			Image.InspectorParams2 params3 = new Image.InspectorParams2();
			params3._Image = _Dot;
			params3._Position = _DotPos;
			Image image = m_layer.CreateImage(params3);
			if (image == null)
				return;
			m_invisibleDots.Add(image);
		}
		int size = _Dot._Width;
		InspectorPos dotPos = _DotPos.Clone();
		// Centres the row in 1024 units: the row width is size * count + step * (count - 1). With
		// size 20, step 10 and 3 dots, the start is (1024 - 60 - 20) / 2 = 472, then 502 and 532
		// after each step.
		dotPos._X = (1024 - size * dotsCount - _DotStep * (dotsCount - 1)) / 2;
		for (i = 0; i < dotsCount; ++i)
		{
			// Slot i uses the highlighted dot on the current page and otherwise a grey dot shifted
			// past it; on page 1 of 3, slot 0 gets grey[0], slot 1 the highlight and slot 2
			// grey[1].
			Image image2 = (i == currentDotsPage) ? m_currentDot : m_invisibleDots[(i < currentDotsPage) ? i : (i - 1)];
			Rect rect = UI.CalcRect(new InspectorRect(dotPos, _Dot._Width, _Dot._Height));
			image2.SetRect(rect);
			dotPos._X += size + _DotStep;
		}
		m_currentDotsPage = currentDotsPage;
	}

    private IEnumerator PostScreenFacebook()
    {
        // The loop runs at most once: every path leaves through break or yield break, so it serves
        // as a block that can be exited early.
        while (true)
        {
            if (m_postWidgets == null || m_postWidgets.Count == 0)
                break;
            // Waiting for the end of the frame lets ReadPixels read a fully rendered frame;
            // waiting out onScroll keeps the capture from catching a page mid-slide.
            yield return new WaitForEndOfFrame();
            while (m_widgetsLayerScroller != null && m_widgetsLayerScroller.onScroll)
                yield return new WaitForEndOfFrame();
            Rect rect = m_postWidgets[0].GetRect();
            // Rounds the rect inward (ceil on origin, floor on size) so the read stays within the
            // widget's pixels.
            int x = Mathf.CeilToInt(rect.x), y = Mathf.CeilToInt(rect.y), width = Mathf.FloorToInt(rect.width), height = Mathf.FloorToInt(rect.height);
            // Any part outside the screen aborts without posting and without a wait window.
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > UnityEngine.Screen.width || y + height > UnityEngine.Screen.height)
                break;
            // RGB24 without mipmaps; Apply pushes the read pixels into the texture before it is
            // shared or encoded.
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(x, y, width, height), 0, 0);
            tex.Apply();
            // Twitter has no case here, so nothing is posted for it; the wait window opens only
            // when the processor accepts the request.
            switch (m_params.shareType)
            {
                case Params.ShareType.Facebook:
                    if (m_shareProcessor.FacebookShare(m_params.message, tex))
                        CreateWaitWindow();
                    break;
                case Params.ShareType.IOS:
                    if (m_shareProcessor.ShareImage(m_params.message, tex.EncodeToPNG(), Constants.deadRouteUrl_Site))
                        CreateWaitWindow();
                    break;
            }
            yield break;
        }
    }

    private void Return()
    {
        // Without a main layer there is nowhere to queue the event, and back or cancel does
        // nothing.
        if (m_layer != null)
            m_layer.AddEvent(new Event(m_params.returnScreen, m_params.returnScreenParams));
    }
}
