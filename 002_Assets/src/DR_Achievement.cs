/*
 * Empty global-namespace subclass of Achievement that declares no fields or methods.
 */
using dr;
using UnityEngine;

public class DR_Achievement : Achievement
{

}
