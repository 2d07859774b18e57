/*
 * Chooses a video-ad reward in static state shared by every instance, then builds a button showing
 * that reward's icon. IsAvailable does the choosing and has to run before Init, because Init
 * builds nothing while no reward is held. A held reward is kept while video for its ad type is
 * still available. Otherwise a new one is picked: coins, or supplies, with a coin flip when both
 * are possible. ClearCurrentReward drops the held reward so the next IsAvailable picks again.
 */
using UnityEngine;
using ui;
using dr;

public class Widget_WatchForRewardButton : Widget
{
    public ui.TextButton.InspectorParams3 _Button = null;
    public ui.Image.InspectorParams2[] _Images = null;
    public ui.StaticText.InspectorParamsExt[] _Texts = null;

    private TextButton m_button = null;
    private RectHelper m_widgetRect = null;

    /// <summary>
    /// Static, so the pick survives across widget instances and is read through reward and
    /// rewardType.
    /// </summary>
    private static ShopItemBase m_reward = null;
    private static pellavel.ads.VideoReward m_rewardType = pellavel.ads.VideoReward.None;

    public Widget_WatchForRewardButton()
    {
    }

    public override Rect GetRect()
    {
        return m_widgetRect.rect;
    }

    public static ShopItemBase reward { get { return m_reward; } }
    public static pellavel.ads.VideoReward rewardType { get { return m_rewardType; } }

    public static bool IsAvailable()
    {
        // A held reward whose video is gone is dropped and a fresh pick follows.
        if (m_reward)
        {
            if (pellavel.ads.AdManager.IsVideoAvailable(m_rewardType))
            {
                return true;
            }
            else
            {
                m_reward = null;
            }
        }
        

        bool coinsVideo = pellavel.ads.AdManager.IsVideoAvailable(pellavel.ads.VideoReward.Coins);
        bool suppliesVideo = pellavel.ads.AdManager.IsVideoAvailable(pellavel.ads.VideoReward.Supplies);
        ShopItemBase coinReward = dri.App.account.GetWatchRewardCoins();

        // Coins win when a coin reward exists and coin video is available, and either supplies
        // video is missing or the random draw is below 0.5. Otherwise supplies are used if their
        // video is available. If neither applies, m_reward stays null and the result is false;
        // m_rewardType keeps its old value.
        if (coinReward && coinsVideo && (!suppliesVideo || Rand.value < 0.5f))
        {
            m_reward = coinReward;
            m_rewardType = pellavel.ads.VideoReward.Coins;
        }
        else
        {
            if (suppliesVideo)
            {
                // GetWatchReward may yield nothing, in which case the method returns false.
                m_reward = dri.App.account.GetWatchReward();
                m_rewardType = pellavel.ads.VideoReward.Supplies;
            }
        }

        return m_reward != null;
    }

    public static void ClearCurrentReward()
    {
        m_reward = null;
    }

    public void Init(ui.Event buttonEvent, InspectorPos placement, Rect relative, Layer layer)
    {
        if (placement == null || layer == null)
        {
            return;
        }

        if (!m_reward)
        {
            return;
        }

        // The button is drawn with the reward's shop icon; if that is not a DRStyle_Image, nothing
        // is built.
        DRStyle_Image style = m_reward.shopIcon as DRStyle_Image;
        if (!style)
        {
            return;
        }

        m_widgetRect = new ui.RectHelper();
        m_widgetRect.Init(placement, _Width, _Height, relative);

        // Overwrites the inspector's button style with the reward icon before creating the button.
        _Button._Button = style;
        m_button = m_widgetRect.CreateButton(_Button, buttonEvent, layer);

        if (_Images != null)
        {
            foreach (ui.Image.InspectorParams2 param in _Images)
            {
                m_widgetRect.CreateImage(param, layer);
            }
        }

        m_widgetRect.CreateTexts(_Texts, layer);
    }

    /// <summary>
    /// The button is hidden and disabled rather than destroyed.
    /// </summary>
    public override void ManualDestroy()
    {
        if (m_button != null)
        {
            m_button.visible = false;
            m_button.enabled = false;
        }
    }
}
