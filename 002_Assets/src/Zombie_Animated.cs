/*
 * Empty subclass of dr.Zombie_Animated declared in the global namespace, adding nothing.
 */
using UnityEngine;

public class Zombie_Animated : dr.Zombie_Animated
{

}
