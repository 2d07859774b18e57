namespace dr
{
	//--------------------------------------------------------------------------------
	//Platform
	//the name the game server and the tournament and ad data use for this build
	//--------------------------------------------------------------------------------
	public static class Platform
	{
		/// <summary>
		/// This is always "android", whatever device the build runs on.
		/// </summary>
		public static string name { get { return "android"; } }
	}
}
