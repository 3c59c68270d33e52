// Stand-in for Unity's player loop: the frame loop the start program drives, coroutines, Invoke, Time and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float maximumDeltaTime = 0.3333333f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
		float until;
		public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
		public override bool keepWaiting { get { return Time.unscaledTime < until; } }
	}
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public bool allowSceneActivation = true;
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingFor;
		float resumeAt;
		int yieldFrame;
		internal bool finished;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Stop() {
			finished = true;
			owner.coroutines.Remove(this);
		}

		// Whether it resumes now, in phase (the part of the frame running: Fixed, Update or EndOfFrame).
		internal bool Ready(EngineLoop.Phase phase) {
			if (finished) return false;
			object w = waitingFor;
			if (w is WaitForFixedUpdate) return phase == EngineLoop.Phase.Fixed;
			if (w is WaitForEndOfFrame) return phase == EngineLoop.Phase.EndOfFrame;
			if (phase != EngineLoop.Phase.Update) return false;
			if (w == null) return Time.frameCount > yieldFrame;
			if (w is WaitForSeconds) return Time.time >= resumeAt && Time.frameCount > yieldFrame;
			if (w is Coroutine) return ((Coroutine)w).finished;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			return Time.frameCount > yieldFrame;
		}

		internal void Step(EngineLoop.Phase? phase) {
			while (!finished) {
				if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e, owner);
					Stop();
					return;
				}
				if (!more) {
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction)) { stack.Push((IEnumerator)y); continue; }
				waitingFor = y;
				yieldFrame = Time.frameCount;
				if (y is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				if (y is CustomYieldInstruction && !((CustomYieldInstruction)y).keepWaiting && phase == EngineLoop.Phase.Update) continue;
				return;
			}
		}
	}

	public static class EngineLoop {
		public enum Phase { Fixed, Update, EndOfFrame }

		internal class Invocation {
			internal MonoBehaviour target;
			internal string method;
			internal float time;
			internal float repeat;
			internal bool cancelled;
		}

		class Methods { internal MethodInfo update, lateUpdate, fixedUpdate; }

		static readonly List<Component> registered = new List<Component>();
		static readonly HashSet<Component> registeredSet = new HashSet<Component>();
		static readonly Dictionary<Type, Methods> methodCache = new Dictionary<Type, Methods>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly List<string> sceneNames = new List<string>();
		static readonly List<KeyValuePair<string, AsyncOperation>> sceneRequests = new List<KeyValuePair<string, AsyncOperation>>();
		static float fixedAccumulator;
		internal static float levelLoadTime;
		internal static Scene activeScene;

		// Seconds of real time each Step() advances by default.
		public static float frameTime = 1f / 60f;
		public static bool quitRequested { get; internal set; }

		// Only behaviours with an Update, LateUpdate or FixedUpdate are called each frame, as in Unity.
		internal static void Register(Component c) {
			Methods m = MethodsOf(c.GetType());
			if ((m.update != null || m.lateUpdate != null || m.fixedUpdate != null) && registeredSet.Add(c)) registered.Add(c);
		}
		internal static void Unregister(Component c) { if (registeredSet.Remove(c)) registered.Remove(c); }

		// Marks a GameObject as a prefab asset: no Awake/Update, not found by Find, kept across scene loads.
		public static GameObject MakePrefab(GameObject go) {
			go.isPrefab = true;
			go.dontDestroyOnLoad = true;
			return go;
		}

		public static void RegisterScene(string name, Action build) {
			if (!sceneNames.Contains(name)) sceneNames.Add(name);
			sceneBuilders[name] = build;
		}
		internal static int SceneIndex(string name) { return sceneNames.IndexOf(name); }

		internal static void RequestScene(string name, AsyncOperation op) {
			if (!sceneBuilders.ContainsKey(name)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			sceneRequests.Add(new KeyValuePair<string, AsyncOperation>(name, op));
		}

		internal static void ScheduleDestroy(Object obj, float t) {
			if (t <= 0f) obj.destroyPending = true;
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, t <= 0f ? float.NegativeInfinity : Time.time + t));
		}

		static Methods MethodsOf(Type t) {
			Methods m;
			if (!methodCache.TryGetValue(t, out m)) {
				m = new Methods { update = Messages.Find(t, "Update", 0), lateUpdate = Messages.Find(t, "LateUpdate", 0), fixedUpdate = Messages.Find(t, "FixedUpdate", 0) };
				methodCache[t] = m;
			}
			return m;
		}

		static void CallAll(Func<Methods, MethodInfo> pick) {
			foreach (Component c in registered.ToArray()) {
				if (c.destroyed || !Lifecycle.IsLive(c) || !Lifecycle.started.Contains(c)) continue;
				MethodInfo m = pick(MethodsOf(c.GetType()));
				if (m != null) Messages.Call(c, m, null);
			}
		}

		static void RunCoroutines(Phase phase) {
			coroutines.RemoveAll(c => c.finished);
			foreach (Coroutine c in coroutines.ToArray()) if (c.Ready(phase)) c.Step(phase);
		}

		public static void Step() { Step(frameTime); }

		// One frame: Start, FixedUpdate steps with physics, Update, coroutines, Invoke, LateUpdate, end of frame, destroys, scene loads.
		public static void Step(float dt) {
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			float scaled = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
			Lifecycle.RunPendingStarts();

			fixedAccumulator += scaled;
			while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime) {
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				// Time.time keeps the last frame's value during FixedUpdate here, while Unity
				// returns Time.fixedTime when Time.time is read inside FixedUpdate.
				Time.deltaTime = Time.fixedDeltaTime;
				CallAll(m => m.fixedUpdate);
				Physics.Simulate(Time.fixedDeltaTime);
				RunCoroutines(Phase.Fixed);
				Lifecycle.RunPendingStarts();
			}

			Time.deltaTime = scaled;
			Time.time += scaled;
			CallAll(m => m.update);
			RunCoroutines(Phase.Update);
			RunInvokes();
			Lifecycle.RunPendingStarts();
			CallAll(m => m.lateUpdate);
			RunCoroutines(Phase.EndOfFrame);
			Input.EndFrame();
			// Destroys with no delay happen after the end-of-frame coroutines here; Unity carries
			// them out after the Update loop and before rendering, so before WaitForEndOfFrame
			// resumes.
			RunDestroys();
			RunSceneLoads();
		}

		// A fresh start of the player: every object and prefab goes, with all pending work, and time starts again.
		public static void Reset() {
			foreach (GameObject go in GameObject.all.ToArray()) if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
			coroutines.Clear(); invocations.Clear(); destroyQueue.Clear(); sceneRequests.Clear();
			Time.time = Time.unscaledTime = Time.fixedTime = 0f; Time.timeScale = 1f; Time.frameCount = 0;
			fixedAccumulator = 0f; levelLoadTime = 0f; quitRequested = false;
			activeScene = default(Scene);
		}

		public static void Run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) Step(); }
		public static void RunSeconds(float seconds) { for (float t = 0f; t < seconds && !quitRequested; t += frameTime) Step(); }

		static void RunInvokes() {
			foreach (Invocation inv in invocations.ToArray()) {
				if (inv.cancelled || !inv.target) { invocations.Remove(inv); continue; }
				if (Time.time < inv.time) continue;
				if (inv.repeat > 0f) inv.time += inv.repeat;
				else { invocations.Remove(inv); inv.target.invokes.Remove(inv); }
				MethodInfo m = Messages.Find(inv.target.GetType(), inv.method, 0);
				if (m != null) Messages.Call(inv.target, m, null);
				else Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
			}
		}

		static void RunDestroys() {
			foreach (var entry in destroyQueue.ToArray()) {
				if (entry.Value > Time.time) continue;
				destroyQueue.Remove(entry);
				if (entry.Key) entry.Key.DestroyNow();
			}
		}

		static void RunSceneLoads() {
			while (sceneRequests.Count > 0) {
				var request = sceneRequests[0];
				if (request.Value != null && !request.Value.allowSceneActivation) return;
				sceneRequests.RemoveAt(0);
				LoadNow(request.Key);
				if (request.Value != null) request.Value.isDone = true;
			}
		}

		static void LoadNow(string name) {
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
			destroyQueue.RemoveAll(e => !e.Key);
			activeScene = new Scene(name, SceneIndex(name));
			levelLoadTime = Time.time;
			sceneBuilders[name]();
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed && !go.inPrefab && go.activeInHierarchy) Messages.Send(go, "OnLevelWasLoaded", activeScene.buildIndex);
		}
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene {
		readonly string _name;
		readonly int _index;
		internal Scene(string name, int index) { _name = name; _index = index; }
		public string name { get { return _name; } }
		public int buildIndex { get { return _index; } }
	}

	public static class SceneManager {
		public static Scene GetActiveScene() { return EngineLoop.activeScene; }
		public static void LoadScene(string sceneName) { EngineLoop.RequestScene(sceneName, null); }
		public static AsyncOperation LoadSceneAsync(string sceneName) {
			AsyncOperation op = new AsyncOperation();
			EngineLoop.RequestScene(sceneName, op);
			return op;
		}
	}
}
