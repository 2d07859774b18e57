/*
 * Subclass of dr.LevelProgress_Distance that adds only a public parameterless constructor.
 */
using dr;

public class LevelProgress_Distance : dr.LevelProgress_Distance {
	public		LevelProgress_Distance() {}
}
