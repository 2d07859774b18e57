/*
 * Opens a link through Unity's Application.OpenURL.
 */
using UnityEngine;

namespace pellavel
{
	//--------------------------------------------------------------------------------
	//Url
	//--------------------------------------------------------------------------------
	public static class Url
	{
		public static void Open(string url)
		{
			// A null or empty url is ignored.
			if (string.IsNullOrEmpty(url)) return;
			Application.OpenURL(url);
		}
	}
}
