/*
 * MonoBehaviour that only stores inspector-assigned money, reward item entries and a Style_Image,
 * with no logic.
 */
using UnityEngine;
using dr.ui;

namespace dr
{
    public class DailyBonus : MonoBehaviour
    {
        public Money.Inspector _Money;
        public InspectorReward.InspectorRewardItem[] _Items;
        public Style_Image _Image;
    }
}
