/*
 * Subclass of dr.LevelProgress_Kill that adds only a public parameterless constructor.
 */
using dr;

public class LevelProgress_Kill : dr.LevelProgress_Kill {
	public		LevelProgress_Kill() {}
}
