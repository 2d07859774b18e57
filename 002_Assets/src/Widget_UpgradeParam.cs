/*
 * Builds one row of an upgrade screen for a single parameter, in one of two forms: a cost form
 * with cash and coin upgrade buttons, prices and a full-upgrade icon, or a progress form with a
 * bar. Both Init overloads start the same way. Each makes a new RectHelper from the placement, the
 * widget's own width and height and the relative rect, then adds the two backgrounds and the name
 * text. SetUpgradeProgress only acts once the progress form has stored its bar image; after the
 * cost form it returns without change.
 */
using UnityEngine;
using System;
using ui;

public class Widget_UpgradeParam : Widget 
{
    public ui.Image.InspectorParams2 _Background;
    public ui.Image.InspectorParams2 _Background2;
    public ui.StaticText.InspectorParams _ParamName;
    public ui.TextButton.InspectorParams2 _ButtonUpgradeCash           = null;
    public ui.TextButton.InspectorParams2 _ButtonUpgradeCoins          = null;
    public ui.Image.InspectorParams2 _FullUpgradeIcon      = null;
    public ui.InspectorPos _UpgradeCashCostPos;
    public ui.InspectorPos _UpgradeCoinsCostPos;
    public ui.StaticText.InspectorParams _OrText;
    public ui.Image.InspectorParams2 _UpgradeProgress;
    public int _UpgradeProgressWidth;
    /// <summary>
    /// Set only by the progress Init; it stays null after the cost Init, which makes
    /// SetUpgradeProgress a no-op.
    /// </summary>
    private ui.Image m_upgradeProgress;
    /// <summary>
    /// Recreated on each Init; every control of this widget is positioned through it, and GetRect
    /// reports its rect.
    /// </summary>
    private ui.RectHelper m_widgetRect;

    public Widget_UpgradeParam()
    {
    }

    public override Rect GetRect()
    {
        return m_widgetRect.rect;
    }

    /// <summary>
    /// Cost form; nothing is created when upgradeCost or layer is null.
    /// </summary>
    public void Init(
        dr.Money upgradeCost, string paramName, 
        bool fullUpgrade,
        ui.Event cashEvent, ui.Event coinsEvent,
        ui.InspectorPos placement, Rect relative, ui.Layer layer)
    {
        if (upgradeCost == null || layer == null)
        {
            return;
        }

        m_widgetRect = new ui.RectHelper();
        m_widgetRect.Init(placement, _Width, _Height, relative);

        m_widgetRect.CreateImage(_Background, layer);
        m_widgetRect.CreateImage(_Background2, layer);

        // The name is written into the shared inspector params before the text is created, so that
        // field keeps the last name passed in.
        _ParamName._Text = paramName;
        m_widgetRect.CreateText(_ParamName, layer);

        if (fullUpgrade)
        {
            m_widgetRect.CreateImage(_FullUpgradeIcon, layer);
        }
        else
        {
            // A currency's button and price appear only when that price is above zero. The flag
            // marks the price as unaffordable only when it exceeds the balance: cost 100 with 80
            // cash is flagged, cost 80 with 80 cash is not.
            if (upgradeCost.cash > 0)
            {
                m_widgetRect.CreateButton(_ButtonUpgradeCash, cashEvent, layer);
                m_widgetRect.CreateMoney(upgradeCost.cash, upgradeCost.cash > dri.App.account.money.cash,
                    MoneyControl.InspectorParams.Type.Cash, dr.GlobalParams.MoneyStyles.Style.Default, 
                    _UpgradeCashCostPos, layer);
            }
            
            if (upgradeCost.coins > 0)
            {
                m_widgetRect.CreateButton(_ButtonUpgradeCoins, coinsEvent, layer);
                m_widgetRect.CreateMoney(upgradeCost.coins, upgradeCost.coins > dri.App.account.money.coins,
                    MoneyControl.InspectorParams.Type.Coins, dr.GlobalParams.MoneyStyles.Style.Default, 
                    _UpgradeCoinsCostPos, layer);
            }

            // The "or" text separates the two buttons, so it is shown only when both currencies
            // are offered.
            if (upgradeCost.cash > 0 && upgradeCost.coins > 0)
            {
                m_widgetRect.CreateText(_OrText, layer);
            }
        }
    }

    /// <summary>
    /// Progress form: background, name and bar, with no buttons.
    /// </summary>
    public void Init(
        float progress, string paramName,
        ui.InspectorPos placement, Rect relative, ui.Layer layer)
    {
        if (layer == null)
        {
            return;
        }

        m_widgetRect = new ui.RectHelper();
        m_widgetRect.Init(placement, _Width, _Height, relative);

        m_widgetRect.CreateImage(_Background, layer);
        m_widgetRect.CreateImage(_Background2, layer);

        _ParamName._Text = paramName;
        m_widgetRect.CreateText(_ParamName, layer);

        // The bar image is kept so that later SetUpgradeProgress calls can resize it.
        m_upgradeProgress = m_widgetRect.CreateImage(_UpgradeProgress, layer);

        SetUpgradeProgress(progress);
    }

    public void SetUpgradeProgress(float progress)
    {
        if (m_upgradeProgress == null)
        {
            return;
        }

        Rect r = m_upgradeProgress.rect;
        // Full width is the configured width times UI.GetScaleH of the bar's position scale.
        // Progress is clamped to 0..1, so width 200, factor 1 and progress 0.25 give 50, while
        // progress 1.5 gives 200. Only the width changes; the rest of the current rect is kept.
        float width = ((float)_UpgradeProgressWidth) * UI.GetScaleH(_UpgradeProgress._Position._Scale);
        r.width = width * Mathf.Clamp01(progress);

        m_upgradeProgress.SetRect(r);
    }
}
