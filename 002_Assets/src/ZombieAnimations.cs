/*
 * Empty subclass of dr.ZombieAnimations declared in the global namespace, adding nothing.
 */
using UnityEngine;

public class ZombieAnimations : dr.ZombieAnimations
{

}
