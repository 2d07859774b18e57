/*
 * Empty global-namespace subclass of Shocker with no members of its own.
 */
using dr;
using UnityEngine;

public class DR_Shocker : Shocker
{

}
