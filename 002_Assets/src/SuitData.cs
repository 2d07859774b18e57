/*
 * Empty global-namespace subclass of dr.SuitData with no added members.
 */
using UnityEngine;

public class SuitData : dr.SuitData
{

}
