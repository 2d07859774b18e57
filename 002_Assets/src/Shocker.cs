/*
 * Item holding the shoot-line effect, particles, sound and light for a discharge.
 */
using UnityEngine;

public class Shocker: FunItem
{
    public ShootLine _ShootLineEffect;
    public GameObject _ShockParticles;
    public AudioClip _DischargeSound;
    public Light _DischargeLight;
    public float _DischargeLightTime;
}
