// Stand-in for UnityEngine.Advertisements (Unity Ads asset-store SDK 1.x): ShowOptions, how to show an ad.
using System;

namespace UnityEngine.Advertisements
{
	public class ShowOptions
	{
		public bool pause { get; set; }
		public Action<ShowResult> resultCallback { get; set; }
	}
}
