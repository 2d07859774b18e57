// Stand-in for UnityEngine (Unity 4.x): Light (nothing is lit; enabled is held by Behaviour).
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		internal Light()
		{
		}
	}
}
