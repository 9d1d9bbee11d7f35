// Stand-in for the Unity engine: Input (mouse, one touch, keys) and Screen, fed by EngineHost, and TouchScreenKeyboard.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27,
		Alpha0 = 48, Alpha1, Alpha5 = 53, Alpha8 = 56, Alpha9,
		A = 97, B, C, D, E, G = 103, H, K = 107, L, M, N, P = 112, S = 115, T, V = 118, W, X,
		Keypad0 = 256
	}

	public static class Input
	{
		// what the host asked for, applied at the start of the next frame
		internal static Vector2 pendingPos;
		internal static bool pendingDown;
		internal static List<KeyCode> pendingKeys = new List<KeyCode>();

		static Vector2 pos, lastPos;
		static bool down, wasDown;
		static List<KeyCode> keysDown = new List<KeyCode>(), keysUp = new List<KeyCode>();
		static Touch[] current = new Touch[0];

		internal static void BeginFrame()
		{
			lastPos = pos; wasDown = down;
			pos = pendingPos; down = pendingDown;
			keysUp = keysDown;
			keysDown = new List<KeyCode>(pendingKeys);
			pendingKeys.Clear();
			if (!down && !wasDown) { current = new Touch[0]; return; }
			TouchPhase phase = !wasDown ? TouchPhase.Began : !down ? TouchPhase.Ended : pos != lastPos ? TouchPhase.Moved : TouchPhase.Stationary;
			// The tap count is always 1 in this stub, whereas Unity counts quick repeated taps.
			current = new[] { new Touch { position = pos, deltaPosition = wasDown ? pos - lastPos : Vector2.zero, tapCount = 1, phase = phase } };
		}

		internal static void Reset()
		{
			pendingPos = pos = lastPos = Vector2.zero;
			pendingDown = down = wasDown = false;
			pendingKeys.Clear(); keysDown.Clear(); keysUp.Clear();
			current = new Touch[0];
		}

		public static Vector3 mousePosition { get { return new Vector3(pos.x, pos.y, 0); } }
		/// <summary>
		/// Only button 0 is ever reported here, and it is held whenever the pointer is down, so any
		/// other button number gives false. Unity also reports the right and middle mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down && !wasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !down && wasDown; }
		public static int touchCount { get { return current.Length; } }
		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static Touch GetTouch(int index) { return current[index]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
	}

	public static class Screen
	{
		internal static int w = 1280, h = 720;
		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool fullScreen { get; set; }
	}

	public class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; internal set; }
	}
}
