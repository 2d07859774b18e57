// Stand-in for UnityEngine (Unity 4.x): TrackedReference, the base of engine-owned handles such as AnimationState:
// true while it refers to something, == compares what it refers to.
namespace UnityEngine
{
	public class TrackedReference
	{
		internal TrackedReference()
		{
		}

		// false once the engine side is gone (an AnimationState of a destroyed Animation)
		internal virtual bool IsAlive() { return true; }

		static bool IsNull(TrackedReference x)
		{
			return (object)x == null || !x.IsAlive();
		}

		public static implicit operator bool(TrackedReference exists)
		{
			return !IsNull(exists);
		}

		public static bool operator ==(TrackedReference x, TrackedReference y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(TrackedReference x, TrackedReference y)
		{
			return !(x == y);
		}

		public override bool Equals(object o)
		{
			return o is TrackedReference && this == (TrackedReference)o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
