/*
 * Unity component holding the level list that tournaments choose their level from.
 */
using UnityEngine;

public class MultiplayerLevels : MonoBehaviour
{
	public LevelDesc[] 			_TournamentLevels;
}
