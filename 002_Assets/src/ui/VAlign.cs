namespace ui
{
	//------------------------------------------------------------------------------------------
	// vertical anchor of a control: side of the screen (or relative rect) the y is taken
	// from, and the part of the control (_T top, _C center, _B bottom edge) put there
	//------------------------------------------------------------------------------------------
	public enum VAlign
	{
		Top,
		Top_C,
		Top_B,
		Bottom,
		Bottom_T,
		Bottom_C,
		Center_C,
		Center_T,
		Center_B
	}
}
