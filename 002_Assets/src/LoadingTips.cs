/*
 * Returns a random tip from the configured array, or an empty string when there are no tips or the
 * picked entry is null.
 */
using UnityEngine;

using dr;

public class LoadingTips : MonoBehaviour {

    public string[] _Tips;

    public string GetRandomTip()
    {
        if (_Tips == null ||
            _Tips.Length == 0)
        {
            return string.Empty;
        }

        return _Tips[Rand.Random(_Tips.Length)] ?? string.Empty;
    }

}
