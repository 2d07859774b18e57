/*
 * Empty DSector subtype that marks a left-turn sector prefab.
 */
using UnityEngine;

namespace dr
{
    public class DSector_LeftTurn : DSector
    {
    }
}
