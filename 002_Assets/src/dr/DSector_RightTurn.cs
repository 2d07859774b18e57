/*
 * Empty DSector subtype that marks a right-turn sector prefab.
 */
using UnityEngine;

namespace dr
{
    public class DSector_RightTurn : DSector
    {
    }
}
