/*
 * Base weapon component holding Inspector-set references and values: a shoot point, muzzle effect,
 * light and line effects, sounds, and drop settings for clips and shells.
 */
using UnityEngine;
using dr;

public class Weapon: MonoBehaviour
{
    public Transform _ShootPoint;
    public GameObject _ShootEffect;
    public Transform _ShootEffectPoint;
    public float _EffectTime;
    public Light _ShootLight;
    public float _ShootLightTime;
    public Transform _ShootLightPoint;
    public ShootLine _ShootLineEffect;
    public AudioClip _ShootSound;
    public AudioClip _EmptySound;
    public AudioClip _ClipDropSound;
    public AudioClip _ReloadSound;
    public GameObject _ClipObject;
    public bool _ClipVisible;
    /// <summary>
    /// Each drop pairs a spawn point with vectors for linear and angular impulse.
    /// </summary>
    public Transform _ClipDropPoint;
    public Vector3 _ClipDropImpulse;
    public Vector3 _ClipDropTorque;
    public GameObject _ShellObject;
    public Transform _ShellDropPoint;
    public Vector3 _ShellDropImpulse;
    public Vector3 _ShellDropTorque;
    public Transform _LaserSightPoint;    
}
