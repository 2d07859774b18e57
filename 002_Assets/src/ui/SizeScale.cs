namespace ui
{
	//------------------------------------------------------------------------------------------
	// how sizes given for a 1024x768 screen are scaled to the real screen (UI.GetScaleH/V)
	//------------------------------------------------------------------------------------------
	public enum SizeScale
	{
		/// <summary>
		/// Default scales exactly like Max, by the larger of the two screen ratios.
		/// </summary>
		Default,
		Proportional,
		Min,
		Max
	}
}
