/*
 * Starts share requests and hands back a status object for callers to poll. ShareImage writes the
 * image bytes to a PNG in the temp folder and builds an Android send intent through Unity's Java
 * bridge. The intent carries that file and the message, and is started from the current Unity
 * activity. If the file cannot be saved, the status keeps its default Error value. Status setters
 * live on a private subclass, so only Share changes a status while callers see the read-only base
 * type.
 */
using UnityEngine;

namespace dr
{
	public class Share
	{
		public class ShareStatus
		{
			public enum Status
			{
				Sharing,
				Shared,
				Cancelled,
				Error
			};
			
			/// <summary>
			/// Status starts as Error with an empty message, so a status nobody updates reads as a
			/// failure.
			/// </summary>
			protected Status m_status = Status.Error;
			public Status status { get { return m_status; } }
			
			protected string m_error = string.Empty;
			public string errorMessage { get { return m_error; } }
		}
		
		/// <summary>
		/// Callers get this object typed as ShareStatus and so cannot reach the setters.
		/// </summary>
		class ShareStatusInternal: ShareStatus
		{
			internal void SetStatus(Status s) { m_status = s; }
			internal void SetError(string error) { m_error = error; }
		}
		
		private static ShareStatusInternal m_currentSharing = null;
		
		static void DropCurrentSharing()
		{
			if (m_currentSharing != null)
			{
				if (m_currentSharing.status == ShareStatus.Status.Sharing)
				{
					m_currentSharing.SetStatus(ShareStatus.Status.Error);
					m_currentSharing.SetError("unknown error");
				}
				m_currentSharing = null;
			}
		}
		
		public static void Init()
		{
		}
		
		public static ShareStatus ShareMessage(string message)
		{
			ShareStatusInternal ss = new ShareStatusInternal();

			return ss;
		}

		public static ShareStatus ShareImage(string message, byte[] image, string url)
		{
			ShareStatusInternal ss = new ShareStatusInternal();
			
			// The same fixed path is used on every call, so each share reuses one file name.
			string fileName = FileUtils.tempFolder + "/share_image.png";
			if (!FileUtils.SaveFile(fileName, image))
				return ss;

			// The intent is an ACTION_SEND with the file as EXTRA_STREAM, the message as
			// EXTRA_TEXT and type image/png.
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
			
			AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			
			AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + fileName);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);
			intentObject.Call<AndroidJavaObject>("setType", "image/png");

			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
			currentActivity.Call("startActivity", intentObject);

			// Marked Shared as soon as the activity is started, so the status does not wait for
			// the user to finish sharing.
			ss.SetStatus(ShareStatus.Status.Shared);
			return ss;
		}
	}
}
