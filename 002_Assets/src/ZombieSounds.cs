/*
 * Empty subclass of dr.ZombieSounds declared in the global namespace, adding nothing.
 */
using UnityEngine;

public class ZombieSounds : dr.ZombieSounds
{

}
