/*
 * Declares a global Battery type that derives from dr.Battery and adds nothing.
 */
using UnityEngine;

public class Battery : dr.Battery
{
}
