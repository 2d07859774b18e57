// Stand-in for UnityEngine.SocialPlatforms (Unity 4.x): ILocalUser, the player signed in on this device.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}
}
