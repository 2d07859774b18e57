/*
 * Empty component that marks a sector connection point in the scene.
 */
using UnityEngine;

namespace dr
{
    public class SectorConnectionPoint : MonoBehaviour
    {
    }
}
