/*
 * A Weapon subtype that holds an inspector-set freeze radius and particle object.
 */
using UnityEngine;

public class Freezer : Weapon
{
    public float _FreezeRadius;
    public GameObject _FreezeParticles;
}
