/*
 * Empty DSector subtype that marks a T-junction sector prefab.
 */
using UnityEngine;

namespace dr
{
    public class DSector_TJunction : DSector
    {
    }
}
