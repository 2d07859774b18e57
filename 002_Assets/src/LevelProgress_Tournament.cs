/*
 * Survival progress whose only change is that it reports itself as a tournament.
 */
using dr;
using UnityEngine;

public class LevelProgress_Tournament : dr.LevelProgress_Survivial {
	public		LevelProgress_Tournament() {}

	public override bool isTournament {
		get {
			return true;
		}
	}
}
