/*
 * Empty DSector subtype that marks a finish sector prefab.
 */
using UnityEngine;

namespace dr
{
    public class DSector_Finish : DSector
    {
    }
}
