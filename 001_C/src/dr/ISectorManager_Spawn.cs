/*
 * Declares spawning a GameObject from a prefab at a position and rotation.
 */
using UnityEngine;

namespace dr
{
public interface ISectorManager_Spawn
{
  GameObject Spawn( GameObject prefab, Vector3 pos, Quaternion rot );
}
}
