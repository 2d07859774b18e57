// Stand-in for UnityEngine.Advertisements (Unity Ads asset-store SDK 1.x): ShowResult, how an ad ended.
namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}
}
