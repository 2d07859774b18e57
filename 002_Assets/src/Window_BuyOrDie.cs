/*
 * Window offering two shop items, each drawn by its own Widget_Shop_Item on a separate layer next
 * to the window layer. Init builds the window layer, its static images and texts, both item slots
 * and the close button. It also makes an InAppProcessor whose dialog-close event name is handled
 * in OnEvent. OnEvent handles four things: buying with in-game money, starting a store purchase,
 * rebuilding a slot after a finished purchase, and jumping to the shop's weapons tab for an
 * upgrade. ManualUpdate polls store transactions only while no dialog or custom window is open.
 * ManualDestroy removes the item widgets and layers before the window layer and the base cleanup.
 */
using UnityEngine;
using System;
using dr;

using Object = UnityEngine.Object;

public class Window_BuyOrDie : ui.Window
{
    public ui.Image.InspectorParams2 _Background;
    public ui.TextButton.InspectorParams2 _ButtonClose;
    public Widget_Shop_Item _ShopItemWidget;
    public ui.InspectorPos _SuitPos;
    public ui.InspectorPos _WeaponPos;

    public UI_ImageGroup[] _ImageGroups = null;

    public ui.StaticText.InspectorParams[] _Texts = null;

    /// <summary>
    /// State of one slot: the first item UID of what it shows, its own layer, its widget and its
    /// position.
    /// </summary>
    private class Item
    {
        public UID uid;
        public ui.Layer layer = null;
        public Widget_Shop_Item widget = null;
        public ui.InspectorPos pos = null;
    }

    /// <summary>
    /// Exactly two slots: Init puts the weapon position on index 0 and the suit position on index
    /// 1.
    /// </summary>
    private Item[] m_items = new Item[] 
    {
        new Item(), new Item()
    };

    private ui.Layer m_layer = null;
    private ui.Event m_closeEvent = null;

    private InAppProcessor m_inAppProcessor = null;

    public Window_BuyOrDie()
    {
    }

    public override void CloseWindow()
    {
        // m_closeEvent is created in Init, so this fires whatever Init set.
        m_layer.FireEvent(m_closeEvent);
    }

    public void Init(CreateLayer createLayer, DestroyLayer destroyLayer, 
        dr.ShopItemBase item1, dr.ShopItemBase item2)
    {
        // Positions are assigned before any early return.
        m_items[0].pos = _WeaponPos;
        m_items[1].pos = _SuitPos;

        if (createLayer == null)
        {
            return;
        }

        InitWindow(createLayer, destroyLayer);

        m_layer = createLayer("window_buyOrDie", Renderer2D.RenderLayer.Layer2);
        if (m_layer == null)
        {
            return;
        }

        m_layer.opaque = true;

        CreateImage(_Background, m_layer);
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);

        // Slots are built after InitWindow has passed the layer callbacks to the base, since
        // CreateWidget makes a layer per slot.
        CreateWidget(item1, 0);
        CreateWidget(item2, 1);

        m_closeEvent = new ui.Event("close_buyOrDieWindow");

        CreateCloseButton(_ButtonClose, m_layer);

        m_inAppProcessor = new InAppProcessor();
        // This event name must match the case in OnEvent that handles the end of a store
        // transaction.
        m_inAppProcessor.Init(
            new InAppProcessor.CreateOkDialogDelegate(CreateOkDialog),
            "closeInAppProcessorDialog_buyOrDieWindow");
    }

    public override void ManualDestroy()
    {
        if (m_destroyLayer != null)
        {
            // Each slot's widget object is destroyed and its layer released by name before the
            // window layer goes.
            foreach (Item it in m_items)
            {
                if (it.widget)
                {
                    Object.Destroy(it.widget.gameObject);
                }

                if (it.layer != null)
                {
                    m_destroyLayer(it.layer.name);
                    it.layer = null;
                }
            }

            if (m_layer != null)
            {
                m_destroyLayer(m_layer.name);
                m_layer = null;
            }
        }

        // The base cleanup runs last, after this window's own layers are released.
        base.ManualDestroy();
    }

    public override void OnEvent(ui.Event e)
    {
        base.OnEvent(e);

        switch (e.name)
        {
            case "buy_item":
                {
                    if (e.param is Screen_Shop.ItemToBuy)
                    {
                        Screen_Shop.ItemToBuy item = (e.param as Screen_Shop.ItemToBuy);
                        if (!item.shopItem)
                        {
                            return;
                        }

                        // Cash is checked before coins, and the first shortfall shows its dialog
                        // and stops: price 50 cash against a balance of 30 shows the cash dialog
                        // even if coins are also short.
                        if (item.shopItem.price.cash > dri.App.account.money.cash)
                        {
                            CreateNoEnoughCashDialog();
                            return;
                        }

                        if (item.shopItem.price.coins > dri.App.account.money.coins)
                        {
                            CreateNoEnoughCoinsDialog();
                            return;
                        }

                        // Only a successful purchase saves the account and fires "screen_progress"
                        // from the window layer.
                        if (dri.App.account.BuyShopItem(item.shopItem))
                        {
                            dri.App.account.Save();

                            m_layer.FireEvent(new ui.Event("screen_progress"));
                        }
                    }
                }
                break;

            case "buy_product":
                {
                    if (e.param is Screen_Shop.ItemToBuy)
                    {
                        Screen_Shop.ItemToBuy item = (e.param as Screen_Shop.ItemToBuy);
                        // Only valid items marked inApp can start a store purchase.
                        if (item == null ||
                            !item.shopItem ||
                            !item.shopItem.valid ||
                            !item.shopItem.inApp)
                        {
                            return;
                        }

                        if (!App.InApp.isInAppPurchaseAvailable)
                        {
                            CreateInAppDisabledDialog();
                            return;
                        }

                        // Any open dialog is closed first; the wait window appears only if
                        // BuyProduct reports the purchase started.
                        DestroyDialog();

                        if (App.InApp.BuyProduct(item.shopItem.inApp_productID))
                        {
                            CreateWaitWindow();
                        }
                    }
                }
                break;

            case "closeInAppProcessorDialog_buyOrDieWindow":
                {
                    // The dialog is closed whatever the outcome; only the Purchased state goes on.
                    DestroyDialog();

                    if (e.param is InAppProcessor.EventParams)
                    {
                        InAppProcessor.EventParams p = (e.param as InAppProcessor.EventParams);
                        if (p.state != InAppProcessor.State.Purchased)
                        {
                            break;
                        }

                        ShopItemBase sb = dri.App.globalParams.GetProductByID(p.productID);
                        if (!sb)
                        {
                            break;
                        }

                        // Every slot whose stored UID equals the purchased product's first item
                        // UID is rebuilt with that product, so both slots refresh if both match.
                        UID uid = sb.GetItemUID(0);

                        for (int i = 0; i < m_items.Length; i++)
                        {
                            Item it = m_items[i];
                            if (it.uid != uid)
                            {
                                continue;
                            }

                            CreateWidget(sb, i);
                        }
                    }
                }
                break;

            case "upgrade_weapon":
                {
                    if (e.param is Screen_Shop.ItemToBuy)
                    {
                        Screen_Shop.ItemToBuy item = (e.param as Screen_Shop.ItemToBuy);
                        if (!item.shopItem)
                        {
                            return;
                        }

                        Screen_Shop.Params p = new Screen_Shop.Params();
                        p.tab = Screen_Shop.Tab.Weapons;
                        // Opens the shop on the weapons tab with the upgrade window for this
                        // item's first UID, fired through the incoming event.
                        p.showUpgradeWindow = item.shopItem.GetItemUID(0);

                        e.FireEvent(new ui.Event("screen_shop", p));
                    }
                }
                break;

        }
    }

    public override void ManualUpdate()
    {
        base.ManualUpdate();

        // Polling pauses while a dialog or custom window is open; the wait window is removed when
        // a transaction completes or the user cancels.
        if (!customWindowPresent && !dialogPresent && m_inAppProcessor != null)
        {
            if (m_inAppProcessor.ProcessTransactions())
            {
                DestroyWaitWindow();
            }

            if (m_inAppProcessor.userCanceled)
            {
                DestroyWaitWindow();
            }
        }
    }

    private void CreateWidget(ShopItemBase shopItem, int index)
    {
        // Out-of-range indices are ignored.
        if (index < 0 || index >= m_items.Length)
        {
            return;
        }

        Item it = m_items[index];

        // The slot is cleared fully first, so a null shopItem or a missing widget template leaves
        // it empty with UID.EMPTY.
        it.uid = UID.EMPTY;
        if (it.widget)
        {
            Object.Destroy(it.widget.gameObject);
            it.widget = null;
        }

        if (it.layer != null)
        {
            m_destroyLayer(it.layer.name);
            it.layer = null;
        }

        if (shopItem)
        {
            it.uid = shopItem.GetItemUID(0);
        }

        if (!_ShopItemWidget)
        {
            return;
        }

        // The index in the name gives each slot a distinct layer.
        it.layer = m_createLayer("window_buyOrDieItem" + index, Renderer2D.RenderLayer.Layer2);
        if (it.layer == null)
        {
            return;
        }

        it.layer.SetOrder(1);

        it.widget = InstantiateGui<Widget_Shop_Item>(_ShopItemWidget);
        if (it.widget)
        {
            // The widget is positioned relative to the window rect, not the screen.
            it.widget.Init(shopItem,
                Widget_Shop_Item.ViewType.Shop,
                it.pos, m_windowRect, it.layer);
        }
    }
}
