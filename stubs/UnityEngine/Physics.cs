// Stand-in for UnityEngine (Unity 4.x): Physics, answered plainly over the colliders' world bounds (axis-aligned
// boxes): a ray or a cast hits the enabled colliders of active scene objects whose bounds it crosses, nearest first,
// honouring the layer mask (triggers are hit too, as in Unity 4). It also keeps the contacts between bodies and the
// other colliders and sends OnTriggerEnter/OnTriggerExit and OnCollisionEnter/OnCollisionExit when they begin and end.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Physics
	{
		internal const int DefaultRaycastLayers = ~(1 << 2);	// all but "Ignore Raycast"
		internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static readonly bool[,] s_ignoreLayers = new bool[32, 32];
		// contacts begun and not yet ended: the pair of instance ids -> is it a trigger contact
		static readonly Dictionary<long, Contact> s_contacts = new Dictionary<long, Contact>();

		class Contact
		{
			internal Collider a;
			internal Collider b;
			internal bool trigger;
		}

		// forgets the contacts and layer settings (UnityPlayer.Reset)
		internal static void Reset()
		{
			Array.Clear(s_ignoreLayers, 0, s_ignoreLayers.Length);
			s_contacts.Clear();
		}

		//----------------------------------------------------------------------------------------------
		// queries
		//----------------------------------------------------------------------------------------------
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(origin, Vector3.zero, direction, distance, layerMask, false, out hitInfo);
		}

		// the capsule between the centres of its two end spheres, swept as its bounding box
		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hit;
			return CapsuleCast(point1, point2, radius, direction, out hit, distance, layerMask);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo)
		{
			return CapsuleCast(point1, point2, radius, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			Vector3 center = (point1 + point2) * 0.5f;
			Vector3 half = point2 - point1;
			Vector3 extents = new Vector3(Math.Abs(half.x) * 0.5f + radius, Math.Abs(half.y) * 0.5f + radius, Math.Abs(half.z) * 0.5f + radius);
			return Cast(center, extents, direction, distance, layerMask, true, out hitInfo);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in UnityPlayer.LiveComponents<Collider>())
			{
				if (!Queryable(c, layerMask))
					continue;
				if (c.bounds.SqrDistance(position) <= radius * radius)
					result.Add(c);
			}
			return result.ToArray();
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
		{
			Vector3 dir = direction.normalized;
			Vector3 extents = new Vector3(radius, radius, radius);
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in UnityPlayer.LiveComponents<Collider>())
			{
				if (!Queryable(c, layerMask))
					continue;
				RaycastHit hit;
				if (SweepBox(c, origin, extents, dir, distance, true, out hit))
					hits.Add(hit);
			}
			hits.Sort((x, y) => x.m_Distance.CompareTo(y.m_Distance));
			return hits.ToArray();
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			s_ignoreLayers[layer1, layer2] = ignore;
			s_ignoreLayers[layer2, layer1] = ignore;
		}

		internal static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return s_ignoreLayers[layer1, layer2];
		}

		//----------------------------------------------------------------------------------------------
		static bool Queryable(Collider c, int layerMask)
		{
			return c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0;
		}

		// nearest hit of a box (extents zero: a ray) moved along direction
		static bool Cast(Vector3 origin, Vector3 extents, Vector3 direction, float distance, int layerMask, bool hitInside, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude < 0.5f)
				return false;
			bool found = false;
			foreach (Collider c in UnityPlayer.LiveComponents<Collider>())
			{
				if (!Queryable(c, layerMask))
					continue;
				RaycastHit hit;
				if (SweepBox(c, origin, extents, dir, distance, hitInside, out hit) && (!found || hit.m_Distance < hitInfo.m_Distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		// a box with the given extents moved from origin along the unit direction hits the collider's bounds
		internal static bool SweepBox(Collider c, Vector3 origin, Vector3 extents, Vector3 dir, float maxDistance, bool hitInside, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Bounds b = c.bounds;
			b.extents = b.extents + extents;
			float t;
			Vector3 normal;
			bool inside;
			if (!RayBox(b, origin, dir, out t, out normal, out inside))
				return false;
			if (inside && !hitInside)
				return false;	// a ray that starts inside a collider does not hit it
			if (t > maxDistance)
				return false;
			hit.m_Collider = c;
			hit.m_Distance = t;
			hit.m_Normal = inside ? -dir : normal;
			// the point on the collider's own bounds where the moved shape touches it
			Vector3 p = origin + dir * t - Vector3.Scale(normal, extents);
			hit.m_Point = inside ? origin : p;
			return true;
		}

		// slab test of a ray against a box: distance to where it enters, and the normal of that face
		internal static bool RayBox(Bounds b, Vector3 o, Vector3 d, out float distance, out Vector3 normal, out bool inside)
		{
			Vector3 lo = b.min, hi = b.max;
			double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			distance = 0f;
			normal = Vector3.zero;
			inside = false;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
						return false;
					continue;
				}
				double t1 = (lo[i] - o[i]) / d[i];
				double t2 = (hi[i] - o[i]) / d[i];
				float s = -1f;		// entering through the low face: the normal points down the axis
				if (t1 > t2)
				{
					double t = t1; t1 = t2; t2 = t;
					s = 1f;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					axis = i;
					sign = s;
				}
				if (t2 < tMax)
					tMax = t2;
				if (tMin > tMax || tMax < 0.0)
					return false;
			}
			if (tMin <= 0.0 || axis < 0)
			{
				inside = true;
				return true;
			}
			distance = (float)tMin;
			normal[axis] = sign;
			return true;
		}

		//----------------------------------------------------------------------------------------------
		// contacts
		//----------------------------------------------------------------------------------------------
		static long PairKey(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			if (x > y) { long t = x; x = y; y = t; }
			return (x << 32) ^ (y & 0xffffffffL);
		}

		static bool Collides(Collider a, Collider b)
		{
			return !s_ignoreLayers[a.gameObject.layer, b.gameObject.layer];
		}

		// finds which of the other colliders the moving collider touches now; begins and ends contacts.
		// onTouch is told of each solid (non-trigger) collider it overlaps, to push the mover out.
		internal static void UpdateContacts(Collider mover, Rigidbody body, Action<Collider, Bounds> onTouch)
		{
			if (!mover.enabled)
				return;
			Bounds mb = mover.bounds;
			HashSet<long> touching = new HashSet<long>();
			foreach (Collider other in UnityPlayer.LiveComponents<Collider>())
			{
				if ((object)other == (object)mover || !other.enabled || SameBody(mover, body, other))
					continue;
				if (!Collides(mover, other))
					continue;
				Bounds ob = other.bounds;
				if (!mb.Intersects(ob))
					continue;
				long key = PairKey(mover, other);
				touching.Add(key);
				bool trigger = mover.isTrigger || other.isTrigger;
				if (!trigger && onTouch != null)
					onTouch(other, ob);
				if (s_contacts.ContainsKey(key))
					continue;
				Contact contact = new Contact();
				contact.a = mover;
				contact.b = other;
				contact.trigger = trigger;
				s_contacts.Add(key, contact);
				if (trigger)
				{
					UnityPlayer.SendMessage(mover.gameObject, "OnTriggerEnter", other, false);
					UnityPlayer.SendMessage(other.gameObject, "OnTriggerEnter", mover, false);
				}
				else if ((object)body != null || other.attachedRigidbody != null)
				{
					UnityPlayer.SendMessage(mover.gameObject, "OnCollisionEnter", new Collision(other, mb, ob), false);
					UnityPlayer.SendMessage(other.gameObject, "OnCollisionEnter", new Collision(mover, ob, mb), false);
				}
			}
			// contacts of this collider that ended
			List<long> ended = null;
			foreach (KeyValuePair<long, Contact> pair in s_contacts)
			{
				Contact c = pair.Value;
				if ((object)c.a != (object)mover && (object)c.b != (object)mover)
					continue;
				if (touching.Contains(pair.Key))
					continue;
				if (ended == null)
					ended = new List<long>();
				ended.Add(pair.Key);
			}
			if (ended == null)
				return;
			foreach (long key in ended)
			{
				Contact c = s_contacts[key];
				s_contacts.Remove(key);
				Collider other = (object)c.a == (object)mover ? c.b : c.a;
				if (!other || !other.gameObject.activeInHierarchy)
					continue;	// a destroyed or deactivated collider sends no exit
				if (c.trigger)
				{
					UnityPlayer.SendMessage(mover.gameObject, "OnTriggerExit", other, false);
					UnityPlayer.SendMessage(other.gameObject, "OnTriggerExit", mover, false);
				}
				else
				{
					UnityPlayer.SendMessage(mover.gameObject, "OnCollisionExit", new Collision(other, mover.bounds, other.bounds), false);
					UnityPlayer.SendMessage(other.gameObject, "OnCollisionExit", new Collision(mover, other.bounds, mover.bounds), false);
				}
			}
		}

		// parts of one thing do not touch each other: the same object, one inside the other's hierarchy, one rigidbody
		internal static bool SameBody(Collider mover, Rigidbody body, Collider other)
		{
			if ((object)body != null && other.attachedRigidbody == body)
				return true;
			return IsInside(other.transform, mover.transform) || IsInside(mover.transform, other.transform);
		}

		// t is outer or below it
		static bool IsInside(Transform t, Transform outer)
		{
			for (; (object)t != null; t = t.m_parent)
				if ((object)t == (object)outer)
					return true;
			return false;
		}

		// the shortest push that takes box a out of box b (along one axis)
		internal static Vector3 Separation(Bounds a, Bounds b, out Vector3 normal)
		{
			normal = Vector3.up;
			float best = float.MaxValue;
			Vector3 push = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float up = b.max[i] - a.min[i];		// push a towards +axis
				float down = a.max[i] - b.min[i];	// push a towards -axis
				if (up < best)
				{
					best = up;
					push = Vector3.zero; push[i] = up;
					normal = Vector3.zero; normal[i] = 1f;
				}
				if (down < best)
				{
					best = down;
					push = Vector3.zero; push[i] = -down;
					normal = Vector3.zero; normal[i] = -1f;
				}
			}
			return push;
		}
	}
}
