/*
 * Each case resets the player to a 1024x768 screen, initialises the UI, aligns a 100x50 rect
 * offset (10, 20) and checks where it lands; tests run serially because they reset shared player
 * state.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UITests
{
	/// <summary>
	/// Right/Bottom counts the offset inward from the far edges: x = 1024 - 100 - 10 = 914, y = 768
	/// - 50 - 20 = 698.
	/// </summary>
	[Theory]
	[InlineData(ui.HAlign.Left, ui.VAlign.Top, 10, 20)]
	[InlineData(ui.HAlign.Right, ui.VAlign.Bottom, 914, 698)]
	[InlineData(ui.HAlign.Center_C, ui.VAlign.Center_C, 472, 379)]
	[InlineData(ui.HAlign.Left_R, ui.VAlign.Top_B, -90, -30)]
	[InlineData(ui.HAlign.Right_C, ui.VAlign.Bottom_C, 964, 723)]
	public void CalcRect_PlacesRectForAlignment(ui.HAlign h, ui.VAlign v, float x, float y)
	{
		UnityPlayer.Reset();
		UnityPlayer.SetScreen(1024, 768);
		ui.UI.Init();
		Rect r = ui.UI.CalcRect(new Rect(10, 20, 100, 50), h, v, ui.SizeScale.Proportional);
		Assert.Equal(new Rect(x, y, 100, 50), r);
	}
}
