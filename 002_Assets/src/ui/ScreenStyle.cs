namespace ui
{
	//------------------------------------------------------------------------------------------
	// screen shape found by UI.Init: 4:3 (Default), 3:2 (IPhone), 16:9 (IPhone5)
	//------------------------------------------------------------------------------------------
	public enum ScreenStyle
	{
		/// <summary>
		/// Stays the value when the aspect is neither within 0.1 of 16:9 nor of 3:2, as for 4:3 or
		/// any portrait screen.
		/// </summary>
		Default,
		IPhone,
		IPhone5
	}
}
