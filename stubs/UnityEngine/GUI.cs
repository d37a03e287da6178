// Stands in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin, Event): draws nothing; text fields take typed text.
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum EventType { KeyDown = 4, KeyUp = 5, Repaint = 7 }
	public enum TextAnchor { UpperCenter = 1, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextClipping { Clip = 1 }
	public enum FontStyle { }

	public class Event
	{
		public static Event current { get; internal set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
	}

	public class GUIContent
	{
		public static GUIContent none { get { return new GUIContent(); } }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; }
		public TextAnchor alignment { get; set; }
		public TextClipping clipping { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public GUIStyle() { normal = new GUIStyleState(); }
	}

	public sealed class GUISettings
	{
		public Color cursorColor { get; set; }
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUISettings settings { get; private set; }
		public GUISkin() { settings = new GUISettings { cursorColor = Color.white }; }
	}

	public static class GUI
	{
		internal static GameObject _typedInto, _drawing;
		internal static string _typed, _nextName, _focused;
		static GUISkin _skin;

		public static GUISkin skin { get { return _skin ?? (_skin = new GUISkin()); } set { _skin = value; } }
		public static Color color { get; set; }
		public static Color backgroundColor { get; set; }
		public static Color contentColor { get; set; }
		public static bool enabled { get; set; }
		public static int depth { get; set; }

		internal static void Clear() { _typedInto = _drawing = null; _typed = _nextName = _focused = null; _skin = null; color = backgroundColor = contentColor = Color.white; enabled = true; depth = 0; }
		static GUI() { Clear(); }

		// One OnGUI call of every enabled behaviour on an active object, with that event.
		internal static void Pass(EventType type, KeyCode key = KeyCode.None)
		{
			foreach (MonoBehaviour mb in Scene.Behaviours.ToArray())
			{
				if (!mb._live || !mb._started || mb._destroyed || !Scene.Has(mb, "OnGUI")) continue;
				Event.current = new Event { type = type, keyCode = key };
				_drawing = mb._go;
				_nextName = null;
				Scene.Call(mb, "OnGUI");
			}
			Event.current = null;
			_drawing = null;
		}

		static string Field(string text)
		{
			string name = _nextName;
			_nextName = null;
			// Every field drawn by the object being typed into returns the same typed text and
			// takes the focus under its control name. Fields drawn by other objects return their
			// text unchanged.
			if (_typedInto == null || _drawing != (object)_typedInto) return text;
			_focused = name;
			return _typed;
		}

		public static void Label(Rect position, string text) { _nextName = null; }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { _nextName = null; }
		/// <summary>
		/// maxLength is ignored in this overload, unlike the style overload below and Unity, both
		/// of which cut the text to that length.
		/// </summary>
		public static string TextField(Rect position, string text, int maxLength) { return Field(text); }
		public static string TextField(Rect position, string text, GUIStyle style) { return Field(text); }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { string s = Field(text); return maxLength > 0 && s != null && s.Length > maxLength ? s.Substring(0, maxLength) : s; }
		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) { return Field(password); }
		public static void SetNextControlName(string name) { _nextName = name; }
		public static string GetNameOfFocusedControl() { return _focused ?? ""; }
	}
}
