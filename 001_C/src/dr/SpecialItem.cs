/*
 * Tags a PrefabUID item with one of two special Type values.
 */
using UnityEngine;

namespace dr
{
    public class SpecialItem : PrefabUID {
        public SpecialItem.Type _Type;

        public enum Type
        {
            NoAds, UnlimitedEnergy
        };
    }
}
