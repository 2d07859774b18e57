/*
 * Subclass of dr.LevelProgress_Sweep that adds only a public parameterless constructor.
 */
using dr;

public class LevelProgress_Sweep : dr.LevelProgress_Sweep {
	public		LevelProgress_Sweep() {}
}
