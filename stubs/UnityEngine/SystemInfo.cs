// Stand-in for UnityEngine (Unity 4.x): SystemInfo: the device's id (stable for a data folder: a new folder is a new
// install), model and name.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		SystemInfo()
		{
		}

		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string deviceModel { get { return "DeathRun stand-in"; } }
		public static string deviceName { get { return "localhost"; } }
	}
}
