/*
 * Runs the player progress screen: Init creates the main layer and a 3D player model, and
 * ManualUpdate builds the 2D UI only once the model reports it has loaded, so displayed stays
 * false until then. CreateUI places the navigation buttons, the completed-level count, ability
 * icons for the equipped weapon, suit and bracelets, an item indicator, a rank badge, and the
 * weapon and mission widgets on their own layers, which can be destroyed and rebuilt
 * independently. Weapon upgrade events open a custom window that hides the player model while it
 * is open and rebuild the weapon widget when it closes. If the social sign-in state changes after
 * the UI is built, the screen fires screen_progress each frame until it is rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ui;
using dr;
using dri;
using Screen = ui.Screen;
using Event = ui.Event;

public class Screen_Progress : Screen
{
    // Inspector
    public Image.InspectorParams2 _Background;
    public TextButton.InspectorParams2 _ButtonHome;
    public TextButton.InspectorParams2 _ButtonShop;
    public TextButton.InspectorParams2 _ButtonMap;
    public TextButton.InspectorParams2 _ButtonRank;
    public TextButton.InspectorParams2 _ButtonSocial;
    public TextButton.InspectorParams2 _ButtonPlayGames;
    public TextButton.InspectorParams2 _ButtonGPlus;
    public HasItemIndicator _HasItemIndicator;
    public Widget_Mission _MissionWidget;
    public InspectorPos _MissionPos;
    public Widget_Shop_Item _WeaponWidget;
    public InspectorPos _WeaponPos;
    public Window_WeaponUpgrade _WeaponUpgradeWindow;
    public InspectorPos _WeaponAbilityIconPos;
    public InspectorPos _SuitAbilityIconPos;
    public InspectorPos _ItemAbilityIconPos;
    public StaticText.InspectorParams _LevelsCompleted;
    public InspectorRect _PlayerRotationRect;
    public Widget_Badge _BageWidget;
    public InspectorPos _SocialNumberPos;
    public UI_ImageGroup[] _ImageGroups;
    public StaticText.InspectorParams[] _Texts;

    private HasItemIndicator m_hasItemIndicator;
    private Widget_Shop_Item m_weaponWidget;
    private Widget_Mission m_missionWidget;

    // UI
    private Layer m_layer;
    private Layer m_missionLayer;
    private Layer m_weaponLayer;
    /// <summary>
    /// Set only at the end of CreateUI; gates displayed, the social-state check and the one-time UI
    /// build.
    /// </summary>
    private bool m_uiCreated = false;

    // 3D player model
    private PlayerSceneLoader m_player;

    /// <summary>
    /// Sign-in state captured when the buttons were built; ManualUpdate compares it with the live
    /// state to detect a change.
    /// </summary>
    private bool m_socialAuthenticated;

    public override bool displayed
    {
        get { return m_uiCreated; }
    }

    protected override bool OnBackButton()
    {
        // Before Init has made the main layer, back is left to the caller.
        if (m_layer == null)
            return false;
        m_layer.FireEvent(new Event("screen_main"));
        return true;
    }

    public override void Init(CreateLayer createLayer, DestroyLayer destroyLayer, object param)
    {
        if (createLayer == null)
            return;
        // Reset so that a repeated Init waits for the model again before building UI.
        m_uiCreated = false;
        base.Init(createLayer, destroyLayer, param);
	    
        m_layer = createLayer("progress_screen", Renderer2D.RenderLayer.Layer0);
        if (m_layer == null)
            return;

        m_player = new PlayerSceneLoader();
        // Loading progress is polled through m_player.loaded in ManualUpdate; manipulation is
        // limited to the inspector rect converted to screen space.
        m_player.Init("character_info", null, false);
        m_player.EnableManipulating(UI.CalcRect(_PlayerRotationRect), m_layer);
    }

    public override void ManualDestroy()
    {
        // Child widgets and their layers go first, the player model next and the main layer last.
        DestroyMissionWidget();
        DestroyWeaponWidget();
        if (m_hasItemIndicator)
        {
            Destroy(m_hasItemIndicator.gameObject);
            m_hasItemIndicator = null;
        }
        if (m_player != null)
        {
            m_player.ManualDestroy();
            m_player = null;
        }
        if (m_layer != null && m_destroyLayer != null)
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
            case "showGameCenter_progressScreen":
                CreateGooglePlayWindow(new Event("destroyGooglePlayWindow_progressScreen"));
                break;
            case "destroyGooglePlayWindow_progressScreen":
                DestroyCustomWindow();
                break;
            case "signGooglePlus_progressScreen":
                App.social.Authenticate();
                break;
            case "upgrade_weapon":
                // Opens only for an ItemToBuy param, with a window prefab set and no other custom
                // window showing; the player model is hidden while the window is up.
                if (e.param as Screen_Shop.ItemToBuy != null && _WeaponUpgradeWindow != null && !customWindowPresent)
                {
                    Screen_Shop.ItemToBuy itemToBuy = e.param as Screen_Shop.ItemToBuy;
                    if (itemToBuy.shopItem == null)
                        break;
                    RecreateWeaponUpgradeWindow(itemToBuy.shopItem);
                    if (m_player != null)
                        m_player.visible = false;
                }
                break;
            case "recreate_weapon_update_window":
                // Rebuilds the window in place; a param that is not a ShopItemBase only closes the
                // current window.
                RecreateWeaponUpgradeWindow(e.param as ShopItemBase);
                break;
            case "close_weaponUpgrade_window":
                // Rebuilding the weapon widget lets it reflect the account's equipped weapon at
                // close time.
                DestroyCustomWindow();
                RecreateWeaponWidget();
                if (m_player != null)
                    m_player.visible = true;
                break;
	        case "chargeEnergy":
		        CreateEnergyChargeWindow();
		        break;
	        case "close_chargeEnergyWindow":
		        DestroyCustomWindow();
		        break;
            default:
                base.OnEvent(e);
                break;
        }
    }

    public override void ManualUpdate()
    {
        base.ManualUpdate();

        if (m_hasItemIndicator != null)
            m_hasItemIndicator.ManualUpdate();
        if (m_weaponWidget != null)
            m_weaponWidget.ManualUpdate();

        if (m_player != null)
        {
            m_player.ManualUpdate();

            // The UI is built on the first frame the model reports loaded; until then only the
            // model updates.
            if (!m_uiCreated && m_player.loaded)
                CreateUI();
        }
        if (m_uiCreated)
        {
            // Fires screen_progress while the live sign-in state differs from the captured one, so
            // the Play Games or sign-in button can match it.
            if (m_socialAuthenticated != App.social.authenticated)
                m_layer.FireEvent(new Event("screen_progress"));
        }
    }

    private void CreateUI()
    {
        // Needs the main layer from Init; without it nothing is built and m_uiCreated stays false.
        if (m_createLayer == null || m_layer == null)
            return;

        m_layer.CreateImage(_Background);
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);

        m_layer.CreateButton(_ButtonHome, new Event("screen_main"));
        m_layer.CreateButton(_ButtonShop, new Event("screen_shop"));
        m_layer.CreateButton(_ButtonMap, new Event("screen_map"));
        m_layer.CreateButton(_ButtonRank, new Event("screen_rank"));
        m_layer.CreateButton(_ButtonSocial, new Event("screen_social"));
        m_socialAuthenticated = App.social.authenticated;
        // Signed-in players get the Play Games window button; others get the sign-in button, which
        // triggers App.social.Authenticate.
        if (m_socialAuthenticated)
            m_layer.CreateButton(_ButtonPlayGames, new Event("showGameCenter_progressScreen"));
        else
            m_layer.CreateButton(_ButtonGPlus, new Event("signGooglePlus_progressScreen"));

        StaticText text = m_layer.CreateText(_LevelsCompleted);
        if (text != null)
        {
            int completed = 0;
            // Counts only levels in state CompletedClosed; three levels with two of them
            // CompletedClosed show "2".
            foreach (Account.LevelState levelState in App.account.levels)
                if (levelState.state == Account.LevelState.State.CompletedClosed)
                    ++completed;
            text.SetText(completed.ToString());
        }

        WeaponState weapon;
        dr.Grenade grenade;
        Suit suit;
        List<dr.FunItem> items;
        Player.GetEquippedItems(null, out weapon, out grenade, out suit, out items);

        if (weapon != null)
        {
            // The weapon is looked up by uid, while the suit and bracelets below are looked up by
            // prefabUID.
            ShopItemBase shopItem = App.globalParams.GetShopItemByUID(weapon.uid);
            if (shopItem != null && shopItem.shopAbilityIcon != null)
            {
                Image.InspectorParams2 iconParams = new Image.InspectorParams2();
                iconParams._Image = shopItem.shopAbilityIcon;
                iconParams._Position = _WeaponAbilityIconPos;
                m_layer.CreateImage(iconParams);
            }
        }
        if (suit != null)
        {
            ShopItemBase shopItem = App.globalParams.GetShopItemByUID(suit.prefabUID);
            if (shopItem != null && shopItem.shopAbilityIcon != null)
            {
                Image.InspectorParams2 iconParams = new Image.InspectorParams2();
                iconParams._Image = shopItem.shopAbilityIcon;
                iconParams._Position = _SuitAbilityIconPos;
                m_layer.CreateImage(iconParams);
            }
        }
        dr.FunItem bracelets = null;
        // If several Bracelets items are equipped, the last one in the list supplies the icon.
        foreach (dr.FunItem funItem in items)
            if (funItem._Type == dr.FunItem.Type.Bracelets)
                bracelets = funItem;
        if (bracelets != null)
        {
            ShopItemBase shopItem = App.globalParams.GetShopItemByUID(bracelets.prefabUID);
            if (shopItem != null && shopItem.shopAbilityIcon != null)
            {
                Image.InspectorParams2 iconParams = new Image.InspectorParams2();
                iconParams._Image = shopItem.shopAbilityIcon;
                iconParams._Position = _ItemAbilityIconPos;
                m_layer.CreateImage(iconParams);
            }
        }

        if (_HasItemIndicator)
        {
            m_hasItemIndicator = InstantiateGui(_HasItemIndicator);
            if (m_hasItemIndicator)
            {
                m_hasItemIndicator.Init(m_layer, false);
                // Parented under the screen so it sits in this screen's hierarchy; ManualDestroy
                // destroys it separately.
                m_hasItemIndicator.transform.parent = transform;
            }
        }

        if (_BageWidget)
        {
            // The badge is shown only when the count of rank changes is positive.
            int changesCount = Widget_Ranks.GetChangesCount();
            if (changesCount > 0)
            {
                Widget_Badge widget = InstantiateGui(_BageWidget);
                if (widget)
                {
                    widget.Init(changesCount, _SocialNumberPos, UI.screenRect, m_layer);
                }
            }
        }

        RecreateWeaponWidget();
        RecreateMissionWidget();
        m_uiCreated = true;
    }

    private void RecreateMissionWidget()
    {
        // Destroying first keeps repeated calls from stacking widgets; it also releases the layer
        // when m_destroyLayer is set, so the layer is normally created again here.
        DestroyMissionWidget();

        if (!_MissionWidget)
            return;
        if (m_missionLayer == null)
            m_missionLayer =  m_createLayer("progress_screen_mission", Renderer2D.RenderLayer.Layer1);
        if (m_missionLayer == null)     
            return;

        m_missionWidget = InstantiateGui(_MissionWidget);
        if (!m_missionWidget)
            return;

        m_missionWidget.Init(App.account.mission, _MissionPos, UI.screenRect, m_missionLayer);
    }

    private void DestroyMissionWidget()
    {
        if (m_missionWidget)
        {
            Destroy(m_missionWidget.gameObject);
            m_missionWidget = null;
        }

        if (m_missionLayer != null && m_destroyLayer != null)
        {
            m_destroyLayer(m_missionLayer.name);
            m_missionLayer = null;
        }
    }
    
    private void RecreateWeaponWidget()
    {
        DestroyWeaponWidget();

        if (!_WeaponWidget)
            return;
        if (m_weaponLayer == null)
            m_weaponLayer =  m_createLayer("progress_screen_weapon", Renderer2D.RenderLayer.Layer1);
        if (m_weaponLayer == null)     
            return;

        m_weaponWidget = InstantiateGui(_WeaponWidget);
        if (!m_weaponWidget)
            return;

        ShopItemBase weapon = null;
        // With no equipped weapon the widget is still initialized, with a null item.
        WeaponState weaponState = App.account.equippedWeapon;
        if (weaponState != null)
        {
            weapon = App.globalParams.GetShopItemByUID(weaponState.uid);
        }
        m_weaponWidget.Init(weapon, Widget_Shop_Item.ViewType.Progress, _WeaponPos, UI.screenRect, m_weaponLayer);
    }

    private void DestroyWeaponWidget()
    {
        if (m_weaponWidget)
        {
            Destroy(m_weaponWidget.gameObject);
            m_weaponWidget = null;
        }

        if (m_weaponLayer != null && m_destroyLayer != null)
        {
            m_destroyLayer(m_weaponLayer.name);
            m_weaponLayer = null;
        }
    }

    private void RecreateWeaponUpgradeWindow(ShopItemBase weapon)
    {
        // Any open custom window is replaced, so a recreate event swaps the window rather than
        // stacking a second one.
        DestroyCustomWindow();

        if (weapon == null || _WeaponUpgradeWindow == null)
            return;

        Window_WeaponUpgrade widget = InstantiateGui(_WeaponUpgradeWindow);
        if (widget == null)
            return;

        widget.Init(weapon, m_createLayer, m_destroyLayer);
        
        // The upgrade effect plays once: when the last finished upgrade is for this weapon, it is
        // shown and then cleared so reopening the window does not replay it.
        if (App.account.lastFinishedWeaponUpgrade != null && App.account.lastFinishedWeaponUpgrade.weaponUID == weapon.GetItemUID())
        {
            widget.ShowUpgradeEffect();
            App.account.ClearLastFinishedWeaponUpgrade();
        }

        // Registers the window as the screen's custom window, so DestroyCustomWindow on close or
        // recreate removes it.
        SetCustomWindow(widget);
    }
}
