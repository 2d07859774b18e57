/*
 * Empty global-namespace subclass of dr.ZombieAnimation that adds nothing.
 */
using UnityEngine;

public class ZombieAnimation : dr.ZombieAnimation
{

}
