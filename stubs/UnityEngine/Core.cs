// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public partial class Object {
		static int nextId = 1;
		internal bool destroyed;
		internal bool destroyPending;
		internal int instanceId = nextId++;
		string _name = "";
		public virtual string name { get { return _name; } set { _name = value ?? ""; } }
		public HideFlags hideFlags;

		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override int GetHashCode() { return instanceId; }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (!obj || obj.destroyPending) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { if (obj) obj.DestroyNow(); }

		// Marks the object destroyed at once (components and whole hierarchies override this).
		internal virtual void DestroyNow() { destroyed = true; }

		// Copy for Instantiate of a non-hierarchy object (Material, Mesh...).
		internal virtual Object CloneObject() {
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextId++;
			copy.destroyPending = false;
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

		public static Object Instantiate(Object original) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null) {
				Object copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity, false);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Instantiate(original, position, rotation, null);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, parent, true, position, rotation, true);
		}
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, parent, worldPositionStays, Vector3.zero, Quaternion.identity, false);
		}

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.all) {
				if (go.destroyed || !go.activeInHierarchy || go.inPrefab) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public sealed partial class GameObject : Object {
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		internal bool isPrefab;
		internal bool inPrefab { get { for (Transform t = _transform; t != null; t = t.parent) if (t.gameObject.isPrefab) return true; return false; } }
		bool _activeSelf = true;
		Transform _transform;
		/// <summary>
		/// Any string is accepted as a tag here, and CompareTag is a plain string test; Unity
		/// throws when assigning a tag that is not defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			all.Add(this);
			bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			_transform = rect ? new RectTransform() : new Transform();
			_transform.gameObject = this;
			this.components.Add(_transform);
			foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy {
			get { return _activeSelf && !destroyed && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
		}
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value) {
			if (value == _activeSelf) return;
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			bool nowActive = activeInHierarchy;
			if (wasActive != nowActive) Lifecycle.HierarchyActiveChanged(this, nowActive);
		}

		internal void ReplaceTransform(Transform t) {
			Transform old = _transform;
			t.gameObject = this;
			t.CopyFrom(old);
			components[components.IndexOf(old)] = t;
			_transform = t;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (!type.IsInstanceOfType(_transform)) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
				return _transform;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			Serialization.FillEmpty(c);
			components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			}
			Lifecycle.Added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive) {
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}
		void CollectInChildren(Type type, bool includeInactive, List<Component> found) {
			if (destroyed || (!includeInactive && !activeInHierarchy)) return;
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in _transform.children.ToArray()) child.gameObject.CollectInChildren(type, includeInactive, found);
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type) {
			for (Transform t = _transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			bool received = Messages.Send(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
			bool received = Broadcast(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		bool Broadcast(string methodName, object parameter) {
			if (!activeInHierarchy) return false;
			bool received = Messages.Send(this, methodName, parameter);
			foreach (Transform child in _transform.children.ToArray()) received |= child.gameObject.Broadcast(methodName, parameter);
			return received;
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool received = false;
			for (Transform t = _transform; t != null; t = t.parent) received |= Messages.Send(t.gameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void DestroyNow() {
			if (destroyed) return;
			bool wasActive = activeInHierarchy;
			foreach (Transform child in _transform.children.ToArray()) child.gameObject.DestroyNow();
			if (wasActive) foreach (Component c in components.ToArray()) Lifecycle.Disable(c);
			foreach (Component c in components.ToArray()) Lifecycle.Destroyed(c);
			destroyed = true;
			foreach (Component c in components) c.destroyed = true;
			if (_transform.parent != null) _transform.parent.children.Remove(_transform);
			all.Remove(this);
		}
	}

	public partial class Component : Object {
		internal GameObject _gameObject;
		public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
		public bool CompareTag(string t) { return _gameObject.tag == t; }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
		public void BroadcastMessage(string methodName) { _gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, options); }

		internal override void DestroyNow() {
			if (destroyed) return;
			// Destroying a Transform here destroys its whole GameObject; Unity refuses, logs an
			// error and leaves both in place.
			if (this is Transform) { _gameObject.DestroyNow(); return; }
			if (_gameObject.activeInHierarchy) Lifecycle.Disable(this);
			Lifecycle.Destroyed(this);
			destroyed = true;
			_gameObject.components.Remove(this);
		}
	}

	public partial class Behaviour : Component {
		internal bool _enabled = true;
		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (destroyed || !gameObject.activeInHierarchy) return;
				if (value) Lifecycle.Enable(this); else Lifecycle.Disable(this);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
	}

	public partial class MonoBehaviour : Behaviour {
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal readonly List<EngineLoop.Invocation> invokes = new List<EngineLoop.Invocation>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, null);
			coroutines.Add(c);
			EngineLoop.coroutines.Add(c);
			c.Step(null);
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo m = Messages.Find(GetType(), methodName, value != null ? 1 : 0)
				?? Messages.Find(GetType(), methodName, -1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
			Coroutine c = StartCoroutine(routine);
			if (c != null) c.methodName = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			EngineLoop.Invocation inv = new EngineLoop.Invocation { target = this, method = methodName, time = Time.time + time, repeat = repeatRate };
			invokes.Add(inv);
			EngineLoop.invocations.Add(inv);
		}
		public void CancelInvoke() { foreach (EngineLoop.Invocation i in invokes) i.cancelled = true; invokes.Clear(); }
	}

	// Finds and calls message methods by name on components, as Unity does (any visibility, base classes included).
	internal static class Messages {
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// argCount: 0 or 1 = exact preference, -1 = any with at most one parameter.
		internal static MethodInfo Find(Type type, string name, int argCount) {
			var key = (type, name, argCount);
			MethodInfo found;
			if (cache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(Flags)) {
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if ((argCount < 0 && n <= 1) || n == argCount) { found = m; break; }
				}
				if (found != null) break;
			}
			cache[key] = found;
			return found;
		}

		internal static bool Send(GameObject go, string name, object value) {
			bool received = false;
			foreach (Component c in go.components.ToArray()) {
				if (c.destroyed || c is Transform) continue;
				MethodInfo m = Find(c.GetType(), name, value != null ? 1 : 0) ?? Find(c.GetType(), name, -1);
				if (m == null) continue;
				received = true;
				Call(c, m, value);
			}
			return received;
		}

		internal static void Call(Component c, MethodInfo m, object value) {
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? new object[0] : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try {
				object result = m.Invoke(c, args);
				if (result is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
			} catch (TargetInvocationException ex) {
				Debug.LogException(ex.InnerException, c);
			}
		}

		internal static bool Call(Component c, string name) {
			MethodInfo m = Find(c.GetType(), name, 0);
			if (m == null) return false;
			Call(c, m, null);
			return true;
		}
	}

	// Awake / OnEnable / Start / OnDisable / OnDestroy bookkeeping.
	internal static class Lifecycle {
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		internal static readonly List<Component> pendingStart = new List<Component>();
		internal static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly HashSet<Component> enabledNow = new HashSet<Component>();

		static bool IsEnabled(Component c) { Behaviour b = c as Behaviour; return b == null || b._enabled; }

		internal static void Added(Component c) {
			if (c.gameObject.inPrefab || !c.gameObject.activeInHierarchy) return;
			Awake(c);
			if (!c.destroyed && IsEnabled(c) && c.gameObject.activeInHierarchy) Enable(c);
		}

		static void Awake(Component c) {
			if (!awoken.Add(c)) return;
			EngineLoop.Register(c);
			Messages.Call(c, "Awake");
		}

		internal static void Enable(Component c) {
			if (c.gameObject.inPrefab || c.destroyed || !enabledNow.Add(c)) return;
			if (!awoken.Contains(c)) { enabledNow.Remove(c); Awake(c); if (c.destroyed || !IsEnabled(c) || !c.gameObject.activeInHierarchy) return; enabledNow.Add(c); }
			if (!started.Contains(c) && !pendingStart.Contains(c)) pendingStart.Add(c);
			Messages.Call(c, "OnEnable");
		}

		internal static void Disable(Component c) {
			if (!enabledNow.Remove(c)) return;
			Messages.Call(c, "OnDisable");
		}

		internal static void Destroyed(Component c) {
			if (awoken.Remove(c)) Messages.Call(c, "OnDestroy");
			enabledNow.Remove(c);
			started.Remove(c);
			pendingStart.Remove(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
			EngineLoop.Unregister(c);
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active) {
			if (go.inPrefab) return;
			if (active) {
				foreach (Component c in go.components.ToArray()) {
					if (c.destroyed || c is Transform) continue;
					if (!awoken.Contains(c)) Awake(c);
					if (!c.destroyed && IsEnabled(c) && go.activeInHierarchy) Enable(c);
				}
			} else {
				foreach (Component c in go.components.ToArray()) {
					Disable(c);
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
		}

		internal static bool IsLive(Component c) { return enabledNow.Contains(c); }

		internal static void RunPendingStarts() {
			while (pendingStart.Count > 0) {
				Component c = pendingStart[0];
				pendingStart.RemoveAt(0);
				if (c.destroyed || !enabledNow.Contains(c) || !started.Add(c)) continue;
				Messages.Call(c, "Start");
			}
		}
	}
}
