/*
 * Weapon holding the stake prefab, shot impulse, and a second clip's drop settings.
 */
using UnityEngine;

public class StakeGun: Weapon
{
    public Stake _Stake;
    public float _ShotImpulse;
    public GameObject _FilledClipObject;
    public Transform _ClipDropPoint2;
    public Vector3 _ClipDropImpulse2;
    public Vector3 _ClipDropTorque2;
}
