/*
 * Empty DSector subtype that marks a crossroads sector prefab.
 */
using UnityEngine;

namespace dr
{
    public class DSector_Crossroads : DSector
    {
    }
}
