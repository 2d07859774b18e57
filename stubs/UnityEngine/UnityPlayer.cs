// Stand-in for the Unity player loop (the engine's own part, which host/ and the tests drive).
// One Frame():
//   time advances (Time: a fixed step of 1/30 s times timeScale) -> this frame's touches and keys -> OnLevelWasLoaded
//   (the frame after a LoadLevel) -> physics step (engine components, FixedUpdate; not while timeScale is 0) -> Start
//   (once, before the first Update) -> Update -> coroutines (yield null, WaitForSeconds, a Coroutine, anything with
//   isDone such as WWW) -> engine components (animation, audio) -> LateUpdate -> Destroy queue -> coroutines waiting
//   for WaitForEndOfFrame -> Destroy queue -> level load -> Application.Quit.
// Messages are found by reflection (private ones and those of base classes too); an exception in one is printed and
// the frame goes on, as in Unity.
// Input: QueueTouch queues a touch for the next frame that has none for that finger yet, so Tap (Began, then Ended)
// takes two frames; a finger that is down and has nothing queued reports Stationary. Positions are screen pixels,
// origin at the bottom left, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class UnityPlayer
	{
		const float FixedStep = 1f / 30f;
		const int SwipeMoves = 4;
		const float WaitEpsilon = 1e-4f;		// so that float sums of the step reach a WaitForSeconds (0.1 s is 3 frames)

		static readonly List<GameObject> s_objects = new List<GameObject>();			// scene objects, in creation order
		static readonly List<Component> s_components = new List<Component>();		// their components, in order added
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<List<Touch>> s_touchQueue = new List<List<Touch>>();
		static readonly List<HashSet<KeyCode>> s_keyQueue = new List<HashSet<KeyCode>>();
		static readonly Dictionary<int, Vector2> s_fingersDown = new Dictionary<int, Vector2>();
		// frames each finger has been held still since its last change (Touch.deltaTime is the time since then)
		static readonly Dictionary<int, int> s_fingersStill = new Dictionary<int, int>();
		static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<Type, PropertyInfo> s_isDone = new Dictionary<Type, PropertyInfo>();

		static int s_frameCount;
		static bool s_inFrame;
		static bool s_quitRequested;
		static bool s_quitPending;
		static string s_pendingLevel;
		static int s_pendingLevelIndex;
		static bool s_pendingAdditive;
		static int s_levelWasLoaded = -1;

		public static bool quitRequested { get { return s_quitRequested; } }

		public static void SetScreen(int width, int height)
		{
			Screen.s_width = width;
			Screen.s_height = height;
		}

		//----------------------------------------------------------------------------------------------------------------
		// Frames
		//----------------------------------------------------------------------------------------------------------------
		public static void Frames(int n)
		{
			for (int i = 0; i < n && !s_quitRequested; i++)
				Frame();
		}

		public static void Frame()
		{
			if (s_quitRequested)
				return;
			s_inFrame = true;
			s_frameCount++;
			Time.Advance(FixedStep);
			NextInput();

			if (s_levelWasLoaded >= 0)
			{
				int level = s_levelWasLoaded;
				s_levelWasLoaded = -1;
				Broadcast("OnLevelWasLoaded", level);
			}

			// This runs exactly one physics step per frame, where Unity runs as many fixed steps
			// as fit the frame's time, which may be none or several.
			if (Time.timeScale > 0f)
			{
				foreach (Component c in ComponentSnapshot())
					if (!(c is MonoBehaviour) && IsLive(c))
						Guard(c.EngineFixedUpdate);
				CallEnabled("FixedUpdate");
			}

			RunStarts();
			CallEnabled("Update");
			RunCoroutines(false);
			foreach (Component c in ComponentSnapshot())
				if (!(c is MonoBehaviour) && IsLive(c))
					Guard(c.EngineUpdate);
			CallEnabled("LateUpdate");
			ProcessDestroyQueue();
			RunCoroutines(true);
			ProcessDestroyQueue();
			ProcessLevelLoad();
			s_inFrame = false;
			if (s_quitPending)
				Quit();
		}

		//----------------------------------------------------------------------------------------------------------------
		// Input
		//----------------------------------------------------------------------------------------------------------------
		public static void QueueTouch(int fingerId, TouchPhase phase, float x, float y)
		{
			int i = s_touchQueue.Count;
			while (i > 0 && !s_touchQueue[i - 1].Exists(t => t.fingerId == fingerId))
				i--;
			if (i == s_touchQueue.Count)
				s_touchQueue.Add(new List<Touch>());
			s_touchQueue[i].Add(new Touch(fingerId, new Vector2(x, y), FixedStep, phase));
		}

		public static void Tap(float x, float y)
		{
			QueueTouch(0, TouchPhase.Began, x, y);
			QueueTouch(0, TouchPhase.Ended, x, y);
		}

		// Began at the start, SwipeMoves moves along the line, Ended at the end: one frame each
		public static void Swipe(float x1, float y1, float x2, float y2)
		{
			QueueTouch(0, TouchPhase.Began, x1, y1);
			for (int i = 1; i <= SwipeMoves; i++)
			{
				float f = (float)i / SwipeMoves;
				QueueTouch(0, TouchPhase.Moved, x1 + (x2 - x1) * f, y1 + (y2 - y1) * f);
			}
			QueueTouch(0, TouchPhase.Ended, x2, y2);
		}

		// GetKeyDown(key) is true during the next frame that has not this key yet
		public static void Key(KeyCode key)
		{
			int i = s_keyQueue.Count;
			while (i > 0 && !s_keyQueue[i - 1].Contains(key))
				i--;
			if (i == s_keyQueue.Count)
				s_keyQueue.Add(new HashSet<KeyCode>());
			s_keyQueue[i].Add(key);
		}

		static void NextInput()
		{
			List<Touch> touches = new List<Touch>();
			if (s_touchQueue.Count > 0)
			{
				touches = s_touchQueue[0];
				s_touchQueue.RemoveAt(0);
			}
			for (int i = 0; i < touches.Count; i++)
			{
				Touch t = touches[i];
				int still;
				s_fingersStill.TryGetValue(t.fingerId, out still);
				touches[i] = new Touch(t.fingerId, t.position, (still + 1) * FixedStep, t.phase);
				s_fingersStill.Remove(t.fingerId);
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					s_fingersDown.Remove(t.fingerId);
				else
					s_fingersDown[t.fingerId] = t.position;
			}
			foreach (KeyValuePair<int, Vector2> finger in s_fingersDown)
				if (!touches.Exists(t => t.fingerId == finger.Key))
				{
					int still;
					s_fingersStill.TryGetValue(finger.Key, out still);
					s_fingersStill[finger.Key] = still + 1;
					touches.Add(new Touch(finger.Key, finger.Value, (still + 1) * FixedStep, TouchPhase.Stationary));
				}
			HashSet<KeyCode> keys = null;
			if (s_keyQueue.Count > 0)
			{
				keys = s_keyQueue[0];
				s_keyQueue.RemoveAt(0);
			}
			Input.SetFrame(touches.ToArray(), keys);
		}

		//----------------------------------------------------------------------------------------------------------------
		// Application events
		//----------------------------------------------------------------------------------------------------------------
		public static void Pause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
		}

		// OnApplicationQuit to the live objects, PlayerPrefs saved, then every object is destroyed (OnDestroy), as when
		// Unity quits; Frame does nothing afterwards
		public static void Quit()
		{
			if (s_quitRequested)
				return;
			s_quitPending = false;
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
			foreach (GameObject go in s_objects.ToArray())
				if ((object)go.transform.m_parent == null)
					DestroyNow(go);
			s_quitRequested = true;
		}

		internal static void RequestQuit()
		{
			if (s_inFrame)
				s_quitPending = true;
			else
				Quit();
		}

		// for tests: forgets every object (no messages) and starts time, input, levels, resources and prefs over
		public static void Reset()
		{
			foreach (GameObject go in s_objects)
				go.m_destroyed = true;
			foreach (Component c in s_components)
				c.m_destroyed = true;
			s_objects.Clear();
			s_components.Clear();
			s_destroyQueue.Clear();
			s_coroutines.Clear();
			s_touchQueue.Clear();
			s_keyQueue.Clear();
			s_fingersDown.Clear();
			s_fingersStill.Clear();
			Input.SetFrame(new Touch[0], null);
			s_frameCount = 0;
			s_inFrame = false;
			s_quitRequested = false;
			s_quitPending = false;
			s_pendingLevel = null;
			s_levelWasLoaded = -1;
			Time.Reset();
			Random.Reset();
			Application.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			Physics.Reset();
			Social.Reset();
			UnityEngine.Advertisements.Advertisement.Reset();
			SetScreen(960, 640);
		}

		// the root objects of the scene that are active (for a host to show which screen is up)
		public static GameObject[] ActiveRoots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in s_objects)
				if ((object)go.transform.m_parent == null && go.activeSelf)
					roots.Add(go);
			return roots.ToArray();
		}

		//----------------------------------------------------------------------------------------------------------------
		// Scene registry
		//----------------------------------------------------------------------------------------------------------------
		internal static void Register(GameObject go)
		{
			s_objects.Add(go);
			s_components.Add(go.transform);
		}

		internal static List<GameObject> SceneObjects()
		{
			return s_objects;
		}

		// the components of type T on live, active scene objects
		internal static List<T> LiveComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in s_components)
				if (c is T && IsLive(c))
					found.Add((T)(object)c);
			return found;
		}

		static Component[] ComponentSnapshot()
		{
			return s_components.ToArray();
		}

		static bool IsLive(Component c)
		{
			return !c.m_destroyed && c.m_awoken && c.m_gameObject.activeInHierarchy;
		}

		internal static void ComponentAdded(Component c)
		{
			s_components.Add(c);
		}

		// Awake and OnEnable (scripts) or EngineAwake (engine components), once
		internal static void Awaken(Component c)
		{
			if (c.m_awoken || c.m_destroyed)
				return;
			c.m_awoken = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
			{
				Guard(c.EngineAwake);
				return;
			}
			Call(mb, "Awake", null);
			if (mb.enabled && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				Call(mb, "OnEnable", null);
		}

		// a GameObject's activeInHierarchy changed: its subtree (but parts that stay inactive) wakes or sleeps
		internal static void OnActiveChanged(GameObject go, bool active)
		{
			if (go.m_isAsset || go.m_destroyed)
				return;
			foreach (Component c in go.m_components.ToArray())
			{
				if (c.m_destroyed)
					continue;
				MonoBehaviour mb = c as MonoBehaviour;
				if (active)
				{
					if (!c.m_awoken)
						Awaken(c);
					else if (mb != null && mb.enabled)
						Call(mb, "OnEnable", null);
				}
				else if (mb != null)
				{
					if (mb.m_awoken && mb.enabled)
						Call(mb, "OnDisable", null);
					StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.m_gameObject.activeSelf)
					OnActiveChanged(child.m_gameObject, active);
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_awoken || mb.m_destroyed || mb.m_gameObject.m_isAsset || !mb.m_gameObject.activeInHierarchy)
				return;
			Call(mb, mb.enabled ? "OnEnable" : "OnDisable", null);
		}

		//----------------------------------------------------------------------------------------------------------------
		// Messages
		//----------------------------------------------------------------------------------------------------------------
		// the messages that take no argument (an Update(float) is a plain method, not the message)
		static readonly HashSet<string> s_noArgument = new HashSet<string>
		{
			"Awake", "Start", "Update", "LateUpdate", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy", "OnApplicationQuit"
		};

		static MethodInfo FindMessage(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo found;
			if (s_messages.TryGetValue(key, out found))
				return found;
			int maxArguments = s_noArgument.Contains(name) ? 0 : 1;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= maxArguments && !m.IsGenericMethodDefinition)
					{
						if (found == null || m.GetParameters().Length < found.GetParameters().Length)
							found = m;
					}
			s_messages[key] = found;
			return found;
		}

		// calls the message if the script has it (a returned IEnumerator runs as a coroutine); false if it has none
		static bool Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = FindMessage(mb.GetType(), name);
			if (m == null)
				return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				object a = arg;
				Type pt = ps[0].ParameterType;
				if (a != null && !pt.IsInstanceOfType(a))
					a = null;
				if (a == null && pt.IsValueType)
					a = Activator.CreateInstance(pt);
				args = new object[] { a };
			}
			try
			{
				IEnumerator routine = m.Invoke(mb, args) as IEnumerator;
				if (routine != null)
					StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// to every script of the object (messages are not sent to inactive objects)
		internal static void SendMessage(GameObject go, string name, object arg, bool requireReceiver)
		{
			if (Object.IsNull(go) || !go.activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && Call(mb, name, arg))
					received = true;
			}
			if (!received && requireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// to every live script of the active scene objects
		static void Broadcast(string name, object arg)
		{
			foreach (Component c in ComponentSnapshot())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && IsLive(mb))
					Call(mb, name, arg);
			}
		}

		static void CallEnabled(string name)
		{
			foreach (Component c in ComponentSnapshot())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_started && mb.enabled && IsLive(mb))
					Call(mb, name, null);
			}
		}

		// Start, once, for every enabled live script that has not started (those that Start adds too)
		static void RunStarts()
		{
			for (int i = 0; i < s_components.Count; i++)
			{
				MonoBehaviour mb = s_components[i] as MonoBehaviour;
				if (mb != null && !mb.m_started && mb.enabled && IsLive(mb))
				{
					mb.m_started = true;
					Call(mb, "Start", null);
				}
			}
		}

		//----------------------------------------------------------------------------------------------------------------
		// Coroutines
		//----------------------------------------------------------------------------------------------------------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null");
				return null;
			}
			if (!owner.m_gameObject.activeInHierarchy || owner.m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine);
			s_coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines)
				if ((object)c.m_owner == (object)owner)
					c.m_done = true;
			s_coroutines.RemoveAll(c => c.m_done);
		}

		// runs the coroutine to its next yield; a yielded IEnumerator runs inside it at once
		static void Step(Coroutine c)
		{
			while (!c.m_done)
			{
				IEnumerator top = c.m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (!more)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0)
						Finish(c);
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.m_stack.Push(nested);
					continue;
				}
				c.m_current = y;
				c.m_yieldFrame = s_frameCount;
				WaitForSeconds wait = y as WaitForSeconds;
				if (wait != null)
					c.m_waitUntil = Time.time + wait.m_seconds;
				return;
			}
		}

		// a coroutine that waits for this one goes on at once
		static void Finish(Coroutine c)
		{
			c.m_done = true;
			s_coroutines.Remove(c);
			foreach (Coroutine waiting in s_coroutines.ToArray())
				if (!waiting.m_done && waiting.m_current == c)
					Step(waiting);
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object y = c.m_current;
			if (y is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame)
				return false;
			if (y is WaitForSeconds)
				return c.m_yieldFrame < s_frameCount && Time.time + WaitEpsilon >= c.m_waitUntil;
			Coroutine other = y as Coroutine;
			if (other != null)
				return other.m_done;
			if (y != null)
			{
				PropertyInfo isDone = IsDoneProperty(y.GetType());
				if (isDone != null)
					return (bool)isDone.GetValue(y, null);
			}
			return c.m_yieldFrame < s_frameCount;
		}

		// WWW and the like: wait until isDone
		static PropertyInfo IsDoneProperty(Type type)
		{
			PropertyInfo p;
			if (!s_isDone.TryGetValue(type, out p))
			{
				p = type.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
				if (p != null && p.PropertyType != typeof(bool))
					p = null;
				s_isDone[type] = p;
			}
			return p;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done)
					continue;
				if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy)
				{
					Finish(c);
					continue;
				}
				if (Ready(c, endOfFrame))
					Step(c);
			}
		}

		//----------------------------------------------------------------------------------------------------------------
		// Destroy
		//----------------------------------------------------------------------------------------------------------------
		internal static void QueueDestroy(Object obj, float t)
		{
			if (Object.IsNull(obj))
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).m_gameObject : null);
			if ((object)go != null && go.m_isAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, t > 0f ? Time.time + t : float.NegativeInfinity));
		}

		static void ProcessDestroyQueue()
		{
			for (int i = 0; i < s_destroyQueue.Count; )
			{
				KeyValuePair<Object, float> item = s_destroyQueue[i];
				if (item.Value <= Time.time)
				{
					s_destroyQueue.RemoveAt(i);
					DestroyNow(item.Key);
					i = 0;
				}
				else
					i++;
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c == null)
			{
				obj.m_destroyed = true;
				Resources.Forget(obj);
				return;
			}
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
				SendDestroyMessages(mb);
			c.m_gameObject.m_components.Remove(c);
			c.m_destroyed = true;
			s_components.Remove(c);
		}

		static void SendDestroyMessages(MonoBehaviour mb)
		{
			if (!mb.m_awoken || mb.m_gameObject.m_isAsset)
				return;
			if (mb.enabled && mb.m_gameObject.activeInHierarchy)
				Call(mb, "OnDisable", null);
			Call(mb, "OnDestroy", null);
			StopCoroutines(mb);
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(root, tree);
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components.ToArray())
					if (c is MonoBehaviour && !c.m_destroyed)
						SendDestroyMessages((MonoBehaviour)c);
			Transform parent = root.transform.m_parent;
			if ((object)parent != null)
				parent.m_children.Remove(root.transform);
			root.transform.m_parent = null;
			foreach (GameObject go in tree)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components)
					c.m_destroyed = true;
				if (go.m_isAsset)
					Resources.Forget(go);
			}
			s_objects.RemoveAll(o => o.m_destroyed);
			s_components.RemoveAll(o => o.m_destroyed);
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.m_children)
				CollectTree(child.m_gameObject, tree);
		}

		//----------------------------------------------------------------------------------------------------------------
		// Levels
		//----------------------------------------------------------------------------------------------------------------
		internal static void RequestLevel(string name, int index, bool additive)
		{
			s_pendingLevel = name;
			s_pendingLevelIndex = index;
			s_pendingAdditive = additive;
		}

		static void ProcessLevelLoad()
		{
			if (s_pendingLevel == null)
				return;
			string name = s_pendingLevel;
			s_pendingLevel = null;
			if (!s_pendingAdditive)
			{
				foreach (GameObject go in s_objects.ToArray())
					if (!go.m_destroyed && (object)go.transform.m_parent == null && !go.m_dontDestroyOnLoad)
						DestroyNow(go);
				Time.LevelLoaded();
				s_levelWasLoaded = s_pendingLevelIndex;
			}
			GameObject content = Resources.Load("Levels/" + name) as GameObject;
			if ((object)content != null)
			{
				Object copy = Object.Instantiate(content);
				copy.name = content.name;
			}
		}
	}
}
