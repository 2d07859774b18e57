namespace ui
{
	//------------------------------------------------------------------------------------------
	// horizontal anchor of a control: side of the screen (or relative rect) the x is taken
	// from, and the part of the control (_L left, _C center, _R right edge) put there
	//------------------------------------------------------------------------------------------
	public enum HAlign
	{
		/// <summary>
		/// Unity saves these by number, so reordering changes saved controls; add new values at the
		/// end.
		/// </summary>
		Left,
		Left_C,
		Left_R,
		Right,
		Right_L,
		Right_C,
		Center_C,
		Center_L,
		Center_R
	}
}
