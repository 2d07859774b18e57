/*
 * Derives from dr.GlobalParams and adds no members of its own.
 */
using UnityEngine;

public class GlobalParams : dr.GlobalParams
{
}
