/*
 * Subclass of dr.LevelProgress_Tutorial that adds only a public parameterless constructor.
 */
using dr;

public class LevelProgress_Tutorial : dr.LevelProgress_Tutorial {
	public		LevelProgress_Tutorial() {}
}
