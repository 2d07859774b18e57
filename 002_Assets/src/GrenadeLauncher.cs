/*
 * Weapon holding the launched grenade prefab, its shot impulse and an up force.
 */
using UnityEngine;

public class GrenadeLauncher: Weapon
{
    public LauncherGrenade _Grenade;
    public float _ShotImpulse;
    public float _UpForce;
}
