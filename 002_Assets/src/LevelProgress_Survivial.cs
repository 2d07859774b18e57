/*
 * Survival progress that adds an inspector-assigned image style field, _RewardsLine.
 */
using dr;
using UnityEngine;

public class LevelProgress_Survivial : dr.LevelProgress_Survivial {
	public DRStyle_Image	_RewardsLine;

	public		LevelProgress_Survivial() {}
}
