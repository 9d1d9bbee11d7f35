// Stand-in for the Unity engine: the host side (what the player's runtime does), used by the console start and the tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		// Resources.Load templates by path (case-insensitive): an inactive GameObject or a Func<GameObject> making one.
		public static Dictionary<string, object> Prefabs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		public static string PersistentDataPath = ".";
		public static bool QuitRequested;
		public static int ExceptionCount;

		public static void Reset()
		{
			Engine.Reset();
			Input.Reset();
			Prefabs.Clear();
			Resources.loaded.Clear();
			QuitRequested = false;
			ExceptionCount = 0;
			Seed(0);
			SetScreen(1280, 720);
		}

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
		public static void SetScreen(int width, int height) { Screen.w = width; Screen.h = height; }
		public static void Seed(int seed) { Random.rng = new System.Random(seed); }

		// Mouse and a single touch, from the next frame on.
		public static void SetPointer(Vector2 position, bool down) { Input.pendingPos = position; Input.pendingDown = down; }
		// Down in the next frame, up in the one after.
		public static void PressKey(KeyCode key) { Input.pendingKeys.Add(key); }

		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }
		public static void Quit() { Broadcast("OnApplicationQuit", null); }
		static void Broadcast(string message, object arg)
		{
			foreach (GameObject go in AllObjects.ToArray())
				foreach (Component c in go.components.ToArray()) {
					var b = c as MonoBehaviour;
					var m = b == null ? null : b.GetType().GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
					if (m == null) continue;
					try { m.Invoke(b, System.Reflection.BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null); }
					catch (Exception e) { Engine.Report(e); }
				}
		}

		// Live, active GameObjects, children included, in creation order.
		public static IEnumerable<GameObject> AllObjects { get { return Engine.objects.Where(go => go.activeInHierarchy).ToList(); } }
	}
}
