/*
 * Empty DSector subtype that marks a straight street sector prefab.
 */
using UnityEngine;

namespace dr
{
    public class DSector_Street : DSector
    {
    }
}
