/*
 * Subclasses the WeaponUpgrade type of the dr namespace without adding members.
 */
using UnityEngine;
using dr;

public class WeaponUpgrade: dr.WeaponUpgrade
{}
