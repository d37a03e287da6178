// Stands in for UnityEngine.Input, KeyCode, Touch, Screen and Physics raycasts, fed by the player loop (UnityEngine.StandIn.Player).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// The keys the game reads.
	public enum KeyCode { None = 0, Return = 13, Escape = 27, A = 97, D = 100, M = 109, R = 114, F3 = 284 }
	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		internal static HashSet<KeyCode> _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
		internal static bool[] _mDown = new bool[3], _mHeld = new bool[3], _mUp = new bool[3];
		internal static GameObject _hit;

		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Key(name)); }
		public static bool GetMouseButton(int button) { return _mHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return _mDown[button]; }
		public static bool GetMouseButtonUp(int button) { return _mUp[button]; }
		/// <summary>
		/// Always 0 here, unlike Unity, which returns the configured axis value.
		/// </summary>
		public static float GetAxis(string axisName) { return 0; }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

		// Unity's key names: "a", "return" ...
		internal static KeyCode Key(string name)
		{
			string n = name.Replace(" ", "");
			KeyCode k;
			if (Enum.TryParse(n, true, out k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		internal static void Clear()
		{
			_down.Clear(); _up.Clear(); _hit = null;
			for (int i = 0; i < 3; i++) _mDown[i] = _mHeld[i] = _mUp[i] = false;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024 by 768 here; Unity reports the real screen size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static Resolution currentResolution { get { return new Resolution { width = 1024, height = 768 }; } }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}

	// During a click (see Player.Click) every ray hits the clicked object's collider, as the mouse is over it; else nothing.
	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		internal static bool Hit(Ray ray, float maxDistance, int layerMask, Collider only, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Collider c = Input._hit == null ? null : Input._hit.GetComponent<Collider>();
			if (c == null || !c.enabled || (only != null && only != c) || (layerMask & (1 << Input._hit.layer)) == 0) return false;
			Vector3 p = c.transform.position;
			// The distance is the object's position projected onto the ray, not where the ray
			// meets the collider surface as in Unity.
			float d = Mathf.Max(0, Vector3.Dot(p - ray.origin, ray.direction));
			if (d > maxDistance) return false;
			hit = new RaycastHit { point = ray.GetPoint(d), distance = d };
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { return Hit(ray, distance, layerMask, null, out hitInfo); }
		public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Hit(ray, distance, layerMask, null, out h); }
	}
}
