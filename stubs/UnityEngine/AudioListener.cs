// Stand-in for UnityEngine (Unity 4.x): AudioListener, the ears of the scene (nothing is heard).
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
