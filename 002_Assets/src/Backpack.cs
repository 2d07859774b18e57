/*
 * Declares a global Backpack type that derives from dr.Backpack and adds nothing.
 */
using UnityEngine;

public class Backpack : dr.Backpack
{
}
