/*
 * Empty global-namespace subclass of dr.ShootEffectManager.ShootLine with no added members.
 */
using UnityEngine;

public class ShootLine : dr.ShootEffectManager.ShootLine
{

}
