/*
 * Subclass of dr.LevelProgress_Collect that adds only a public parameterless constructor.
 */
using dr;

public class LevelProgress_Collect : dr.LevelProgress_Collect {
	public		LevelProgress_Collect() {}
}
