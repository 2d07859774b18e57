/*
 * Empty global-namespace subclass of dr.SpecialItem that adds no members.
 */
using UnityEngine;

public class SpecialItem : dr.SpecialItem
{

}
