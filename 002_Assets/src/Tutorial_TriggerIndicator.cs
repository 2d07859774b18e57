/*
 * Forwards Unity's trigger-enter callback to a delegate supplied by the caller, and builds and
 * refreshes a top-left panel showing money, coins, grenades, first aid kits, batteries and energy.
 * HasItemIndicator.Init creates the panel's images, numbers and optional shop or charge buttons on
 * a given layer, then calls ManualUpdate once. Later ManualUpdate calls copy account values into
 * the numbers only when they differ from the values last shown. The energy area is chosen once at
 * Init from the account: a static unlimited-energy image or a Widget_EnergyIndicator.
 */
using UnityEngine;

public class Tutorial_TriggerIndicator : MonoBehaviour
{
    public delegate void OnTrigger(Collider c);

    private OnTrigger m_onTrigger;

    /// <summary>
    /// Holds a single handler: each call replaces the previous delegate instead of adding to it.
    /// </summary>
    public void SetDelegate(OnTrigger d)
    {
        m_onTrigger = d;     
    }

    private void OnTriggerEnter(Collider c)
    {
        // With no delegate set, the trigger entry is dropped.
        if(m_onTrigger != null)
            m_onTrigger(c);   
    }
}

public class HasItemIndicator : Widget
{
    public ui.Number.InspectorParams _Money;
    public ui.Image.InspectorParams2 _MoneyBack;
    public ui.Number.InspectorParams _Coins;
    public ui.Image.InspectorParams2 _CoinsBack;

    public ui.Number.InspectorParams _Grenades;
    public ui.Image.InspectorParams2 _GrenadesBack;
    public ui.Number.InspectorParams _FirstAidKits;
    public ui.Image.InspectorParams2 _FirstAidKitsBack;

    public ui.TextButton.InspectorParams2 _BuyMoneyButton;
    public Widget_EnergyIndicator _EnergyIndicatorWidget;
    public ui.InspectorPos _EnergyIndicatorPos;

    public ui.TextButton.InspectorParams2 _ChargeEnergyButton;
    public ui.Image.InspectorParams2 _UnlimitedEnergy;

    public ui.Number.InspectorParams _Batteries;
    public ui.Image.InspectorParams2 _BatteriesBack;
    public ui.TextButton.InspectorParams2 _BuyBatterieButton;

    /// <summary>
    /// These stay null when Init returns early on a null layer, and ManualUpdate's null checks then
    /// skip them.
    /// </summary>
    private ui.Number m_cash = null;
    private ui.Number m_coins = null;
    private ui.Number m_grenades = null;
    private ui.Number m_firstAidKits = null;
    private ui.Number m_batteries = null;

    private dr.Money m_lastMoney;
    private int m_lastGrenades = 0;
    private int m_lastFirstAidKits = 0;
    private int m_lastBatteries = 0;

    private Widget_EnergyIndicator m_energyIndicator = null;
    private ui.RectHelper m_widgetRect = null;
    //==========================================================================================
    public bool onBlinkCharging
    {
        // False when no indicator exists (unlimited energy, a null layer or a failed
        // instantiation), otherwise true until the indicator reports its charging blink as shown.
        get { return m_energyIndicator && !m_energyIndicator.chargingBlinkShown; }
    }
    //==========================================================================================
    public void Init(ui.Layer layer, bool lockButtons = false)
    {
        // With no layer nothing is built, and every display field stays null.
        if (layer == null)
            return;

        // The panel rect sits at the screen's top-left with the widget's own size, and every child
        // image, number and button is created through it.
        m_widgetRect = new ui.RectHelper();
        ui.InspectorPos pos = new ui.InspectorPos();
        pos._X = 0;
        pos._Y = 0;
        pos._HAlign = ui.HAlign.Left;
        pos._VAlign = ui.VAlign.Top;
        pos._Scale = ui.SizeScale.Default;
        pos._Order = 0;
        m_widgetRect.Init(pos, _Width, _Height, ui.UI.screenRect);

        // These are -1 sentinels, so a real count of 0 grenades still differs from the cached
        // value and is written by the ManualUpdate call at the end of Init.
        m_lastMoney = new dr.Money(-1, -1);
        m_lastGrenades = -1;
        m_lastFirstAidKits = -1;
        m_lastBatteries = -1;

        m_widgetRect.CreateImage(_MoneyBack, layer);
        m_widgetRect.CreateImage(_CoinsBack, layer);
        m_widgetRect.CreateImage(_GrenadesBack, layer);
        m_widgetRect.CreateImage(_FirstAidKitsBack, layer);
        m_widgetRect.CreateImage(_BatteriesBack, layer);
        m_cash = m_widgetRect.CreateNumber(0, _Money, layer);
        m_coins = m_widgetRect.CreateNumber(0, _Coins, layer);
        m_grenades = m_widgetRect.CreateNumber(0, _Grenades, layer);
        m_firstAidKits = m_widgetRect.CreateNumber(0, _FirstAidKits, layer);
        m_batteries = m_widgetRect.CreateNumber(0, _Batteries, layer);

        // Both shop buttons raise the same "screen_shop" event: p opens the Bank tab, and pb opens
        // Inventory with batteries shown.
        var p = new Screen_Shop.Params();
        p.tab = Screen_Shop.Tab.Bank;

        var pb = new Screen_Shop.Params();
        pb.tab = Screen_Shop.Tab.Inventory;
        pb.inventoryShowBatteries = true;

        bool unlimitedEnergy = dri.App.account.unlimitedEnergy;
        // lockButtons suppresses all three buttons, and the charge button is also left out when
        // energy is unlimited.
        if (!lockButtons)
        {
            m_widgetRect.CreateButton(_BuyMoneyButton, new ui.Event("screen_shop", p), layer);
            m_widgetRect.CreateButton(_BuyBatterieButton, new ui.Event("screen_shop", pb), layer);
            if(!unlimitedEnergy)
                m_widgetRect.CreateButton(_ChargeEnergyButton, new ui.Event("chargeEnergy"), layer);
        }

        if(unlimitedEnergy)
        {
            m_widgetRect.CreateImage(_UnlimitedEnergy, layer);
        }
        else
        {
            // The indicator is only created without unlimited energy, so otherwise
            // m_energyIndicator stays null and ShowBlinkChargeAnimation does nothing.
            m_energyIndicator = InstantiateGui<Widget_EnergyIndicator>(_EnergyIndicatorWidget);
            if (m_energyIndicator)
            {
                m_energyIndicator.Init(_EnergyIndicatorPos, m_widgetRect.rect, layer);
                m_energyIndicator.DontShowSpendEnergyEffect();
            }
        }

        // Fills the new numbers at once instead of waiting for the next external update.
        ManualUpdate();
    }
    //==========================================================================================
    public void ShowBlinkChargeAnimation(int oldEnergy)
    {
        if(m_energyIndicator)
            m_energyIndicator.ShowBlinkChargeAnimation(oldEnergy);
    }
    //==========================================================================================
    public override void ManualUpdate()
    {
        dr.Account account = dri.App.account;

        // Cash and coins are refreshed together whenever the account money compares unequal to the
        // cached value.
        if (m_cash != null && m_coins != null && m_lastMoney != account.money)
        {
            m_lastMoney = dri.App.account.money;
            m_cash.Value = m_lastMoney.cash;
            m_coins.Value = m_lastMoney.coins;
        }

        // With no equipped grenade, the grenade number keeps whatever it last showed.
        if (m_grenades != null && account.equippedGrenade != null && m_lastGrenades != account.equippedGrenade.count)
        {
            m_lastGrenades = account.equippedGrenade.count;
            m_grenades.Value = m_lastGrenades;
        }

        if(m_firstAidKits != null && m_lastFirstAidKits != account.firstAidKit)
        {
            m_lastFirstAidKits = account.firstAidKit;
            m_firstAidKits.Value = m_lastFirstAidKits;
        }

        if(m_batteries != null && m_lastBatteries != account.batteries)
        {
            m_lastBatteries = account.batteries;
            m_batteries.Value = m_lastBatteries;
        }

        if (m_energyIndicator)
            m_energyIndicator.ManualUpdate();
    }
}
