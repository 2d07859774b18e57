using UnityEngine;
using UnityEngine.UI;

public class MultiplayerLevels : MonoBehaviour
{
	public LevelDesc[] 			_TournamentLevels;
}
