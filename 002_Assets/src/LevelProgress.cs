/*
 * Subclass of dr.LevelProgress that adds only a public parameterless constructor.
 */
using dr;

public class LevelProgress : dr.LevelProgress {
	public		LevelProgress() {}
}
