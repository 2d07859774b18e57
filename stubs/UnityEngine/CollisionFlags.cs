// Stand-in for UnityEngine (Unity 4.x): CollisionFlags, which sides of a CharacterController touched something in Move.
namespace UnityEngine
{
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4,
	}
}
