/*
 * Weighted random selection over ShopItemBase entries configured in the inspector.
 * InspectorRandomItems holds items with two separate weights, and GetItems builds a RandomItems
 * from either the first or the second. RandomItems keeps the positive-weight entries in order
 * along with running cumulative sums. A draw scales Rand.Value by the total and takes the first
 * entry whose sum reaches it. PopItem draws without replacement and GetItem with replacement, and
 * every removal recomputes the sums.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS0108

namespace dr
{
    [Serializable]
    public class InspectorRandomItems
    {
        [Serializable]
        public class Item
        {
            public ShopItemBase _Item;
            public float _Probability;
            public float _Probability2;
        }

        public Item[] _Items;

        /// <summary>
        /// Passing true selects the _Probability2 weights; each call builds a fresh, independent
        /// RandomItems.
        /// </summary>
        public RandomItems GetItems(bool second)
        {
            return new RandomItems(_Items, second);
        }
    }

    public class RandomItems
    {
        private class Item
        {
            public ShopItemBase item;
            /// <summary>
            /// Running sum of weights up to and including this entry, capped at the total.
            /// </summary>
            public float cumulativeWeight;
            public float weight;
        }

        /// <summary>
        /// Sum of all current weights, refreshed by Recalculate.
        /// </summary>
        private float m_totalWeight;
        private List<Item> m_items = new List<Item>();

        /// <summary>
        /// An empty instance has a count of 0, and both draws return null.
        /// </summary>
        public RandomItems() { }

        /// <summary>
        /// Uses only _Probability; entries with no item or with a weight of zero or less are
        /// skipped.
        /// </summary>
        public RandomItems(InspectorRandomItems.Item[] items)
        {
            if (items == null)
                return;

            m_items.Capacity = items.Length;
            foreach (InspectorRandomItems.Item iitem in items)
            {
                if (!iitem._Item || iitem._Probability <= 0.0f)
                    continue;

                Item item = new Item();
                item.item = iitem._Item;
                item.weight = iitem._Probability;
                item.cumulativeWeight = 0.0f;
                m_items.Add(item);
            }

            Recalculate();
        }

        /// <summary>
        /// The second flag picks _Probability2 as the weight, and the skip test applies to
        /// whichever weight is chosen.
        /// </summary>
        public RandomItems(InspectorRandomItems.Item[] items, bool second)
        {
            if (items == null)
                return;

            m_items.Capacity = items.Length;
            foreach (InspectorRandomItems.Item iitem in items)
            {
                if (!iitem._Item || (second ? iitem._Probability2 <= 0.0f : iitem._Probability <= 0.0f))
                    continue;

                Item item = new Item();
                item.item = iitem._Item;
                item.weight = second ? iitem._Probability2 : iitem._Probability;
                item.cumulativeWeight = 0.0f;
                m_items.Add(item);
            }

            Recalculate();
        }

        // properties
        public int count { get { return m_items.Count; } }

        // methods
        public ShopItemBase PopItem()
        {
            if (m_items.Count == 0)
                return null;

            // With weights 1, 3 and 6 the sums are 1, 4 and 10; a draw of 0.35 gives val 3.5,
            // which passes 1 and stops at 4, picking the second item.
            float val = Rand.Value * m_totalWeight;
            int idx = -1;
            for (int i = 0; i < m_items.Count; ++i)
            {
                if (val > m_items[i].cumulativeWeight)
                    continue;

                idx = i;
                break;
            }

            // Falls back to the last entry when val exceeds every cumulative sum.
            if (idx == -1)
                idx = m_items.Count - 1;

            ShopItemBase res = m_items[idx].item;
            // Removing the entry and recomputing the sums keeps later draws proportional to the
            // remaining weights.
            m_items.RemoveAt(idx);
            Recalculate();

            return res;
        }

        public ShopItemBase GetItem()
        {
            if (m_items.Count == 0)
                return null;

            // Uses the same search as PopItem but leaves the list unchanged, so the same item can
            // come back on later calls.
            float val = Rand.Value * m_totalWeight;
            for (int i = 0; i < m_items.Count; ++i)
            {
                if (val > m_items[i].cumulativeWeight)
                    continue;

                return m_items[i].item;
            }

            return m_items[m_items.Count - 1].item;
        }

        public void RemoveItem(ShopItemBase si)
        {
            bool changed = false;
            // Removes every entry holding si, scanning backwards so RemoveAt does not skip
            // elements; the sums are recomputed only if something was removed.
            for (int i = m_items.Count - 1; i >= 0; --i )
            {
                Item item = m_items[i];
                if (item.item != si)
                    continue;

                m_items.RemoveAt(i);
                changed = true;
            }

            if (changed)
                Recalculate();
        }

        // internal
        private void Recalculate()
        {
            // With no items left, m_totalWeight keeps its old value, but PopItem and GetItem
            // return null before reading it.
            if (m_items.Count == 0)
                return;

            m_totalWeight = 0.0f;
            foreach (Item item in m_items)
            {
                m_totalWeight += item.weight;
            }

            // The second pass stores running totals, so weights 2, 2 and 1 give cumulative sums 2,
            // 4 and 5.
            float totalWeight = 0.0f;
            foreach (Item item in m_items)
            {
                totalWeight += item.weight;
                item.cumulativeWeight = totalWeight;
                if (item.cumulativeWeight > m_totalWeight)
                {
                    item.cumulativeWeight = m_totalWeight;
                }
            }
        }
    }
}
