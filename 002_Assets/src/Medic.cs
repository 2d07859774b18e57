/*
 * Subclasses the Medic type of the dr namespace without adding members.
 */
using UnityEngine;

public class Medic: dr.Medic
{
}
