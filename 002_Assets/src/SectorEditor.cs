/*
 * Declares top-level subclasses of same-named types from the dr namespace, none of which add
 * members. Also declares a serializable pair linking a connection point to a track point.
 */
using UnityEngine;
using System;


public class SectorConnectionPoint: dr.SectorConnectionPoint
{
}

public class DSector_Crossroads: dr.DSector_Crossroads
{
}

public class DSector_Finish: dr.DSector_Finish
{
}

public class DSector_LeftTurn: dr.DSector_LeftTurn
{
}

public class DSector_RightTurn: dr.DSector_RightTurn
{
}

public class DSector_Street: dr.DSector_Street
{
}

public class DSector_TJunction: dr.DSector_TJunction
{
}

public class SectorContainer: dr.SectorContainer
{
}

public class SectorPrefabs: dr.SectorPrefabs
{
}

public class SectorPrepared: dr.SectorPrepared
{
}

public class Sector_Crossroads: dr.Sector_Crossroads
{
}

public class Sector_Finish: dr.Sector_Finish
{
}

public class Sector_LeftTurn: dr.Sector_LeftTurn
{
}

public class Sector_RightTurn: dr.Sector_RightTurn
{
}

public class Sector_Street: dr.Sector_Street
{
}

public class Sector_TJunction: dr.Sector_TJunction
{
}

/// <summary>
/// System.Serializable lets Unity save this plain class and show it as a nested field in the
/// Inspector.
/// </summary>
[System.Serializable]
public class Sector_InspectorPoint 
{
	public SectorConnectionPoint connectionPoint;
	public TrackPoint trackPoint;
}
