/*
 * Empty global-namespace subclass of dr.ZombieAnimation_EventReceiver that adds nothing.
 */
using UnityEngine;

public class ZombieAnimation_EventReceiver : dr.ZombieAnimation_EventReceiver
{

}
