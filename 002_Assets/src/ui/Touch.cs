namespace ui
{
	//------------------------------------------------------------------------------------------
	// one touch of a finger, in screen pixels (y goes down), as TouchProcessor builds it
	//------------------------------------------------------------------------------------------
	public class Touch
	{
		public enum Phase
		{
			/// <summary>
			/// A finger's state before its first touch; a Began is accepted from it without
			/// warning.
			/// </summary>
			None,
			Begin,
			Move,
			End,
			Abort
		}

		public int id;
		public int x;
		public int y;
		/// <summary>
		/// Copied from Unity's touch, the time since its last change.
		/// </summary>
		public float deltaTime;
		public Phase phase;
	}
}
