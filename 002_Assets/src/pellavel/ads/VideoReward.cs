namespace pellavel.ads
{
	//----------------------------------------------------------------------------------------------------
	// what a rewarded video gives (index into the per-reward arrays of the ad systems)
	//----------------------------------------------------------------------------------------------------
	public enum VideoReward
	{
		Coins,
		Energy,
		Supplies,

		/// <summary>
		/// Below Coins (0), the first array index, so None maps to no entry of the per-reward
		/// arrays.
		/// </summary>
		None = -1
	}
}
