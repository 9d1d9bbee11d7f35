// Stand-in for the Unity engine: MonoBehaviour, coroutines, Time, Debug, Application and the frame loop behind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitFor;
		internal float waitUntil;
		internal int frame = -1;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine };
			if (go != null && !go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				c.done = true;
				return c;
			}
			Engine.coroutines.Add(c);
			Engine.Step(c);
			return c;
		}
		public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = Engine.Method(GetType(), methodName), due = Time.time + time, rate = repeatRate });
		}
	}

	public static class Time
	{
		internal const float step = 1f / 30f;
		/// <summary>
		/// These are plain writable fields. In Unity, time, deltaTime and frameCount are read-only
		/// properties that the engine sets; only timeScale can be written.
		/// </summary>
		public static float time, deltaTime = step, timeScale = 1f;
		public static int frameCount;
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) { Engine.Log(message, LogType.Log); }
		public static void LogWarning(object message) { Engine.Log(message, LogType.Warning); }
		public static void LogError(object message) { Engine.Log(message, LogType.Error); }
	}

	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		/// <summary>
		/// Always false in this stub; Unity returns true when running inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always Android in this stub; Unity reports the platform that is actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// In this stub the frame loop never reads this, so it does not pace frames; Reset only
		/// puts it back to -1. In Unity it limits the player's frame rate.
		/// </summary>
		public static int targetFrameRate = -1;
		public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
		/// <summary>
		/// This only raises EngineHost.QuitRequested for the host to check. Nothing stops here and
		/// no OnApplicationQuit is sent, unlike Unity's player, which shuts down.
		/// </summary>
		public static void Quit() { EngineHost.QuitRequested = true; }
		public static void RegisterLogCallback(LogCallback handler) { Engine.logCallback = handler; }
	}

	// The engine's own state and frame loop; EngineHost is its public face.
	internal static class Engine
	{
		internal class Invocation { public MonoBehaviour owner; public MethodInfo method; public float due, rate; }

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>(); // scripts on objects, in the order added
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static Application.LogCallback logCallback;
		static bool inCallback;
		internal static bool building; // while the host's prefab function runs: templates do not wake
		static double clock;

		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo Method(Type t, string name)
		{
			MethodInfo m;
			var key = (t, name);
			if (!methods.TryGetValue(key, out m)) {
				for (Type b = t; m == null && b != null && b != typeof(MonoBehaviour); b = b.BaseType)
					m = b.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
				methods[key] = m;
			}
			return m;
		}

		static Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal static Type FindType(string name)
		{
			Type t;
			if (!types.TryGetValue(name, out t)) {
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
					Type[] all;
					try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
					t = all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
					if (t != null) break;
				}
				types[name] = t;
			}
			return t;
		}

		// Calls a message method (Awake, Start, Update...) if the script declares one; exceptions are reported, not thrown.
		internal static object Call(MonoBehaviour b, string name)
		{
			MethodInfo m = Method(b.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null); }
			catch (Exception e) { Report(e); return null; }
		}

		internal static void Awake(MonoBehaviour b)
		{
			if (b == null || b.awoken || b.destroyed || building) return;
			b.awoken = true;
			Call(b, "Awake");
		}

		internal static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) Awake(c as MonoBehaviour);
			foreach (Transform t in go.transform.children.ToArray()) AwakeTree(t.gameObject);
		}

		// Deactivation stops the coroutines of the scripts below.
		internal static void StopTree(GameObject go)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner != null && c.owner.go != null && c.owner.transform.IsChildOf(go.transform)) c.done = true;
		}

		internal static void Collect<T>(GameObject go, List<T> list)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T && !c.destroyed) list.Add((T)(object)c);
			foreach (Transform t in go.transform.children) Collect(t.gameObject, list);
		}

		internal static void Frame()
		{
			Time.frameCount++;
			// Each frame lasts a fixed 1/30 second, scaled by timeScale, so game time is
			// repeatable. For example, at timeScale 0.5 every frame adds 1/60 second. Unity
			// instead measures the real length of each frame.
			Time.deltaTime = Time.step * Time.timeScale;
			Input.BeginFrame();
			// scripts added during this frame start in the next one
			var running = behaviours.Where(b => b.isActiveAndEnabled).ToList();
			foreach (MonoBehaviour b in running)
				if (!b.started && !b.destroyed && b.isActiveAndEnabled) {
					b.started = true;
					Awake(b);
					var r = Call(b, "Start") as IEnumerator;
					if (r != null) b.StartCoroutine(r);
				}
			foreach (MonoBehaviour b in running) if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
			foreach (Invocation i in invokes.ToArray())
				if (i.due <= Time.time + 1e-4f && invokes.Contains(i)) {
					if (i.rate < 0) invokes.Remove(i); else i.due += Math.Max(i.rate, 1e-4f);
					if (i.owner && i.owner.isActiveAndEnabled) {
						try { i.method.Invoke(i.owner, BindingFlags.DoNotWrapExceptions, null, null, null); } catch (Exception e) { Report(e); }
					}
				}
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && c.frame != Time.frameCount && Ready(c)) Step(c);
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour b in running) if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "LateUpdate");
			var due = pendingDestroys.Where(d => d.Value <= Time.time + 1e-4f).ToList();
			pendingDestroys.RemoveAll(d => d.Value <= Time.time + 1e-4f);
			foreach (var d in due) DoDestroy(d.Key);
			clock += Time.deltaTime;
			Time.time = (float)clock;
		}

		static bool Ready(Coroutine c)
		{
			if (c.waitFor is WaitForSeconds) return Time.time + 1e-4f >= c.waitUntil;
			if (c.waitFor is Coroutine) return ((Coroutine)c.waitFor).done;
			return true;
		}

		// Runs a coroutine up to its next yield.
		internal static void Step(Coroutine c)
		{
			if (!c.owner) { c.done = true; return; }
			c.frame = Time.frameCount;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (!more) {
				c.done = true;
				// whoever waits on this one goes on in the same frame
				foreach (Coroutine w in coroutines.ToArray()) if (!w.done && w.waitFor == c && w.frame != Time.frameCount) Step(w);
				return;
			}
			object y = c.routine.Current;
			if (y is IEnumerator) y = c.owner.StartCoroutine((IEnumerator)y);
			c.waitFor = y;
			if (y is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
		}

		internal static void DoDestroy(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			var go = obj as GameObject;
			if (go != null) {
				foreach (Transform t in go.transform.children.ToArray()) DoDestroy(t.gameObject);
				foreach (Component c in go.components.ToArray()) DoDestroy(c);
				go.transform.destroyed = true;
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				objects.Remove(go);
				go.destroyed = true;
				return;
			}
			var comp = obj as Component;
			if (comp is Transform) return;
			obj.destroyed = true;
			if (comp != null && comp.go != null) comp.go.components.Remove(comp);
			var b = obj as MonoBehaviour;
			if (b != null) {
				behaviours.Remove(b);
				foreach (Coroutine c in coroutines) if (c.owner == b) c.done = true;
				invokes.RemoveAll(i => i.owner == b);
				if (b.awoken) Call(b, "OnDestroy");
			}
		}

		internal static void Log(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			if (logCallback != null) Callback(text, Environment.StackTrace, type);
		}

		internal static void Report(Exception e)
		{
			EngineHost.ExceptionCount++;
			Console.Error.WriteLine("Exception: " + e);
			Callback(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
		}

		static void Callback(string text, string stack, LogType type)
		{
			if (logCallback == null || inCallback) return;
			inCallback = true;
			try { logCallback(text, stack, type); }
			catch (Exception e) { Console.Error.WriteLine("Exception in log callback: " + e); }
			finally { inCallback = false; }
		}

		// Instantiate: copies a GameObject with its children and components, remapping references inside the copy.
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var comp = original as Component;
			var srcGo = comp != null ? comp.go : original as GameObject;
			if (srcGo == null) {
				var asset = original is Material ? new Material((Material)original) : (Object)Activator.CreateInstance(original.GetType(), true);
				if (!(original is Material)) CopyFields(original, asset, null);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			var map = new Dictionary<object, object>();
			var copy = CopyTree(srcGo, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component) CopyFields((Object)pair.Key, (Object)pair.Value, map);
			copy.transform.parentT = null;
			copy.name = srcGo.name + "(Clone)";
			if (srcGo.asset) copy.self = true;
			if (position.HasValue) copy.transform.localPosition = position.Value;
			if (rotation.HasValue) copy.transform.localRotation = rotation.Value;
			if (!position.HasValue && !srcGo.asset) copy.transform.localPosition = srcGo.transform.position;
			if (!rotation.HasValue && !srcGo.asset) copy.transform.localRotation = srcGo.transform.rotation;
			AwakeTree(copy);
			return comp != null ? (Object)map[comp] : copy;
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, true) { layer = src.layer, tag = src.tag, self = src.self };
			map[src] = go;
			foreach (Component c in src.components) {
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = go;
				go.components.Add(n);
				if (n is MonoBehaviour) behaviours.Add((MonoBehaviour)n);
				map[c] = n;
			}
			foreach (Transform t in src.transform.children) CopyTree(t.gameObject, map);
			return go;
		}

		static void CopyFields(Object src, Object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			object m;
			if (v == null || map == null) return v;
			if (map.TryGetValue(v, out m)) return m;
			var arr = v as Array;
			if (arr != null && arr.Rank == 1) {
				arr = (Array)arr.Clone();
				if (!arr.GetType().GetElementType().IsValueType)
					for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
				return arr;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(t, v);
				if (!t.GetGenericArguments()[0].IsValueType)
					for (int i = 0; i < list.Count; i++) list[i] = Remap(list[i], map);
				return list;
			}
			return v;
		}

		internal static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroys.Clear();
			logCallback = null;
			inCallback = false;
			Time.time = 0;
			clock = 0;
			Time.frameCount = 0;
			Time.timeScale = 1;
			Time.deltaTime = Time.step;
			Application.targetFrameRate = -1;
		}
	}
}
