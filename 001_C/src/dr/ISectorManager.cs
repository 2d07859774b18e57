/*
 * Declares adding and removing GameObjects as light probe objects, with an autoDestroy flag.
 */
using UnityEngine;

namespace dr
{
public interface ISectorManager
{
  void AddLightProbeObject( GameObject gameObject, bool autoDestroy );
  void RemoveLightProbeObject( GameObject gameObject );
}
}
