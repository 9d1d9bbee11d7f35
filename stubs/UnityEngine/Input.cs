// Stand-in for the Unity engine: Input (mouse, one touch, keys), Screen and TouchScreenKeyboard, all fed by EngineHost.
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
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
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
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down && !wasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !down && wasDown; }
		public static int touchCount { get { return current.Length; } }
		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static Touch GetTouch(int index) { return current[index]; }
		public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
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
		internal static TouchScreenKeyboard open;
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; internal set; }

		public static TouchScreenKeyboard Open(string text)
		{
			open = new TouchScreenKeyboard { text = text ?? "", active = true };
			return open;
		}
	}
}
