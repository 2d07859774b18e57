/*
 * Spawns decorative child objects for a character from a prefab loaded through Resources.
 * CreateFunItem loads the FunItem asset under "FunItems/" plus the prefab's _ItemID and
 * instantiates it. It then walks its _Items list and places one copy of each item at the owner's
 * child whose name matches the entry's point name. Each copy is parented to that child and
 * recorded by point name, and callers read the records through a copied dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class FunItem : MonoBehaviour
{
    /// <summary>
    /// One inspector entry pairing a point name with the object to spawn at that point.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        public string _PointName;
        public GameObject _Item;
    }

    public Item[] _Items;

    /// <summary>
    /// Set only by CreateFunItem, to the dr.FunItem passed in as prefab.
    /// </summary>
    dr.FunItem m_params;
    /// <summary>
    /// Keyed by point name; holds at most one spawned object per point.
    /// </summary>
    Dictionary<string, GameObject> m_items = new Dictionary<string, GameObject>();

    public dr.FunItem param
    {
        get { return m_params; }
    }

    public Dictionary<string, GameObject> items
    {
        // Returns a new dictionary, so callers can't add or remove entries in m_items, though the
        // GameObjects it holds are the same instances.
        get { return new Dictionary<string, GameObject>(m_items); }
    }

    // FUNCTIONS

    public static FunItem CreateFunItem(dr.FunItem prefab, Transform owner)
    {
        // Returns null when either argument is missing or no asset exists at the computed path.
        if (!prefab || !owner)
        {
            return null;
        }

        string path = "FunItems/" + prefab._ItemID;
        FunItem item = Resources.Load<FunItem>(path);
        if (!item)
        {
            return null;
        }

        // Instantiates the loaded asset, so the returned FunItem is a scene copy rather than the
        // Resources asset itself.
        item = Instantiate(item) as FunItem;
        item.m_params = prefab;
        foreach (Item funItem in item._Items)
        {
            if (funItem == null || string.IsNullOrEmpty(funItem._PointName) || !funItem._Item)
            {
                continue;
            }

            // When two entries name the same point, the first one spawned wins and later ones are
            // skipped.
            if (item.m_items.ContainsKey(funItem._PointName))
            {
                continue;
            }

            Transform point = dr.ComponentAccessor.GetChildByName(funItem._PointName, owner);
            if (!point)
            {
                dri.App.Warning("fun item point ["+funItem._PointName+ "] not found");
                continue;
            }

            GameObject funItemInst = Instantiate(funItem._Item, point.position, point.rotation) as GameObject;
            if (!funItemInst)
            {
                continue;
            }
            // Parenting to the point makes the spawned object follow that child of the owner as it
            // moves.
            funItemInst.transform.parent = point;

            item.m_items.Add(funItem._PointName, funItemInst);
        }

        return item;
    }
}
