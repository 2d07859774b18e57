/*
 * Empty global-namespace subclass of FunItem that declares no fields or methods.
 */
using dr;
using UnityEngine;

public class DR_FunItem : FunItem
{

}
