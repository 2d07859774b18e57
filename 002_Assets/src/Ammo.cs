/*
 * Empty subclass of dr.Ammo declared in the global namespace, adding nothing.
 */
using UnityEngine;

public class Ammo : dr.Ammo
{
    
}
