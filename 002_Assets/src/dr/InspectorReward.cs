/*
 * Turns an inspector-authored reward, meaning money plus one prefab with a count, into a read-only
 * Reward. The Reward constructor copies the money and then tests the prefab's components in a
 * fixed order: ShopItemBase, Grenade, Medic, Battery. The first match fills the type, name, UID,
 * count and icon. Grenade, Medic and Battery prefabs look up their name and icon through
 * DR_APP.globalParams.GetShopItemByUID, and if that lookup fails the reward keeps only its money.
 */
using System;
using UnityEngine;

namespace dr
{
    [Serializable]
    public class InspectorReward
    {
        public Money.Inspector _Money;
        public InspectorRewardItem _Item;
        [Serializable]
        public class InspectorRewardItem
        {
            public MonoBehaviour _Item;
            public int _Count;
        }
    }

    public class Reward
    {
        public enum ItemType
        {
            None = 0,
            Grenade,
            FirstAidKit,
            Adrenaline,
            Battery,
            ShopItem,
        }

        /// <summary>
        /// These defaults describe an empty reward: zero money, no item, type None, the EMPTY UID
        /// and a count of 0.
        /// </summary>
        private Money m_money = new Money(0, 0);
        private ShopItemBase m_item = null;
        private ItemType m_itemType = ItemType.None;
        private String m_itemName = String.Empty;
        private UID m_itemUID = UID.EMPTY;
        private int m_itemCount = 0;
        private ui.Style_Image m_itemIcon = null;

        /// <summary>
        /// A null inspector leaves every default in place, and a missing prefab leaves just the
        /// copied money with itemType None.
        /// </summary>
        public Reward(InspectorReward r)
        {
            // Constructor
            if (r == null)
                return;

            m_money = new Money(r._Money);
            MonoBehaviour itemPrefab = r._Item._Item;
            if (!itemPrefab)
                return;

            // ShopItemBase is checked first, so a prefab carrying both ShopItemBase and Grenade
            // becomes ItemType.ShopItem; this branch stores the component itself and leaves
            // m_itemUID as EMPTY.
            ShopItemBase item = itemPrefab.GetComponent<ShopItemBase>();
            if (item)
            {
                m_item = item;
                m_itemType = ItemType.ShopItem;
                m_itemName = item.title;
                m_itemCount = r._Item._Count;
                m_itemIcon = item.shopIcon;
            }
            else if (itemPrefab.GetComponent<Grenade>())
            {
                Grenade gr = itemPrefab.GetComponent<Grenade>();
                // When no shop entry matches the grenade's UID, the constructor returns with type
                // None and no name, although the money is already set.
                ShopItem item2 = DR_APP.globalParams.GetShopItemByUID(gr.prefabUID);
                if (!item2)
                    return;

                m_itemType = ItemType.Grenade;
                m_itemName = item2._Name;
                m_itemUID = gr.prefabUID;
                m_itemCount = r._Item._Count;
                m_itemIcon = item2._ShopIcon;
            }
            else if (itemPrefab.GetComponent<Medic>())
            {
                Medic medic = itemPrefab.GetComponent<Medic>();
                ShopItem itemShop = DR_APP.globalParams.GetShopItemByUID(medic.prefabUID);
                if (!itemShop)
                    return;

                // Only FirstAidKit and Adrenaline map to a reward type; any other Medic type
                // returns with itemType still None and no name or icon.
                switch (medic._Type)
                {
                    case Medic.Type.FirstAidKit:
                        m_itemType = ItemType.FirstAidKit;
                        break;
                    case Medic.Type.Adrenaline:
                        m_itemType = ItemType.Adrenaline;
                        break;
                    default:
                        return;
                }

                m_itemName = itemShop._Name;
                m_itemUID = medic.prefabUID;
                m_itemCount = r._Item._Count;
                m_itemIcon = itemShop._ShopIcon;
            }
            else if (itemPrefab.GetComponent<Battery>())
            {
                Battery b = itemPrefab.GetComponent<Battery>();
                ShopItem item2 = DR_APP.globalParams.GetShopItemByUID(b.prefabUID);
                if (!item2)
                    return;

                m_itemType = ItemType.Battery;
                m_itemName = item2._Name;
                m_itemUID = b.prefabUID;
                m_itemCount = r._Item._Count;
                m_itemIcon = item2._ShopIcon;
            }
        }

        // properties
        public Money money { get { return m_money; } }
        public ShopItemBase item { get { return m_item; } }
        public ItemType itemType { get { return m_itemType; } }
        public string itemName { get { return m_itemName; } }
        public UID itemUID { get { return m_itemUID; } }
        public int itemCount { get { return m_itemCount; } }
        public ui.Style_Image itemIcon { get { return m_itemIcon; } }
    }
}
