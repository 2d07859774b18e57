/*
 * Empty global-namespace subclass of dr.TrackPoint with no added members.
 */
using dr;
using UnityEngine;

public class TrackPoint : dr.TrackPoint
{

}
