/*
 * Weapon holding a rate of fire and a minimum burst length.
 */
using UnityEngine;

public class MachineGun: Weapon
{
    public float _RateOfFire;
    public int _MinBurstLenght;
}
