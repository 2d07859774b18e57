/*
 * Weapon holding ray radius and distance, plus the count and angle range of its shoot lines.
 */
using UnityEngine;

public class Shotgun : Weapon
{
    public float _ShotgunRayRadius;
    public float _ShotgunRayDistance;
    public int _ShotgunShootLineCount;
    public float _ShotgunShootLineAngleMin;
    public float _ShotgunShootLineAngleMax;
}
