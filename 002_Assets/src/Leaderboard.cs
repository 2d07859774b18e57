/*
 * Empty global-namespace subclass of dr.Leaderboard, adding no members or behaviour.
 */
using UnityEngine;
using dr;

public class Leaderboard : dr.Leaderboard
{

}
