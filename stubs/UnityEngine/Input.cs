// Stand-in for Unity's UnityEngine: Input (state set by the host: mouse, keys, touches), KeyCode, Touch.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static Vector3 mouse;
		static bool held, wasHeld, down, up;
		static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		/// <summary>
		/// Nothing here fills touches, so touchCount stays 0.
		/// </summary>
		public static Touch[] touches { get; private set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int i) => touches[i];

		public static void SetMouse(Vector3 screenPosition, bool buttonHeld) { mouse = screenPosition; held = buttonHeld; }
		public static void PressKey(KeyCode key) => pending.Add(key);

		internal static void BeginFrame()
		{
			down = held && !wasHeld;
			up = !held && wasHeld;
			wasHeld = held;
			keysUp.Clear();
			keysUp.UnionWith(keysDown);
			keysDown.Clear();
			keysDown.UnionWith(pending);
			pending.Clear();
		}

		internal static void Reset()
		{
			mouse = Vector3.zero;
			held = wasHeld = down = up = false;
			pending.Clear();
			keysDown.Clear();
			keysUp.Clear();
		}

		public static Vector3 mousePosition => mouse;
		/// <summary>
		/// Only button 0 is modelled; buttons 1 and 2 always give false, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && wasHeld;
		public static bool GetMouseButtonDown(int button) => button == 0 && down;
		public static bool GetMouseButtonUp(int button) => button == 0 && up;
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		/// <summary>
		/// A pressed key counts as held only in the frame it goes down, unlike Unity, where GetKey
		/// stays true for as long as the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
	}
}
