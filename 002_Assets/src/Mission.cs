/*
 * Subclass of dr.Mission that adds only a public parameterless constructor.
 */
using dr;

public class Mission : dr.Mission {
	public		Mission() {}
}
