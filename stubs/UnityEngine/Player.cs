// Stands in for Unity's player loop: frames, level loading, and the typed commands (click, type, key, wait, show, quit).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine.StandIn
{
	public static class Player
	{
		static Stopwatch _watch = Stopwatch.StartNew();
		static double _clockBase, _realBase, _lastFrame;
		static float _speed = 1;
		static GameObject _hover, _pressed;
		static bool _quitDone, _away;

		internal static void LoseFocus()
		{
			_away = true;
			Scene.SendAll("OnApplicationFocus", false);
		}
		static int _thread = Thread.CurrentThread.ManagedThreadId;

		internal static bool OnFrameThread { get { return Thread.CurrentThread.ManagedThreadId == _thread; } }

		// Real seconds since Reset, multiplied by Speed.
		internal static double Clock { get { return _clockBase + (_watch.Elapsed.TotalSeconds - _realBase) * _speed; } }

		/// <summary>Game time = real time x Speed (default 1).</summary>
		public static float Speed
		{
			get { return _speed; }
			set { _clockBase = Clock; _realBase = _watch.Elapsed.TotalSeconds; _speed = value; }
		}

		/// <summary>Destroys everything and clears the engine's state (coroutines, invokes, input, resources, log callbacks, level, time); reloads PlayerPrefs.</summary>
		public static void Reset()
		{
			_thread = Thread.CurrentThread.ManagedThreadId;
			foreach (GameObject g in Scene.Roots.ToArray()) Scene.DestroyNow(g);
			Scene.Clear();
			Coroutines.Clear();
			Input.Clear();
			Input.mousePosition = Vector3.zero;
			GUI.Clear();
			Resources.Clear();
			Levels.Pending = null;
			Application._log = null;
			Application._quit = _quitDone = false;
			Application.loadedLevelName = null;
			Time.Reset();
			_hover = _pressed = null;
			_away = false;
			_clockBase = _lastFrame = 0;
			_realBase = _watch.Elapsed.TotalSeconds;
			PlayerPrefs.Load();
		}

		/// <summary>As Application.LoadLevel, applied at once.</summary>
		public static void LoadLevel(string name)
		{
			Levels.Request(name, false);
			EndOfFrame();
		}

		/// <summary>One frame: Start, Update, invokes, coroutines, LateUpdate, OnGUI, Destroy, LoadLevel.</summary>
		public static void Frame() { Frame(null, null); }

		static void Frame(Action input, Action gui)
		{
			_thread = Thread.CurrentThread.ManagedThreadId;
			double now = Clock;
			float dt = (float)(now - _lastFrame);
			_lastFrame = now;
			Time.frameCount++;
			Time.deltaTime = dt;
			Time.time += dt;
			if (input != null) input();
			foreach (MonoBehaviour mb in Scene.Behaviours.ToArray())
				if (mb._live && !mb._started && !mb._destroyed) { mb._started = true; Scene.Call(mb, "Start"); }
			Each("Update");
			Coroutines.RunInvokes();
			Coroutines.Run();
			Each("LateUpdate");
			if (gui != null) gui();
			GUI.Pass(EventType.Repaint);
			EndOfFrame();
			Input._down.Clear(); Input._up.Clear();
			for (int i = 0; i < 3; i++) Input._mDown[i] = Input._mUp[i] = false;
			Input._hit = null;
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in Scene.Behaviours.ToArray())
				if (mb._live && mb._started && !mb._destroyed) Scene.Call(mb, message);
		}

		static void EndOfFrame()
		{
			Scene.DestroyDue();
			Levels.LoadPending();
			Scene.Behaviours.RemoveAll(b => b._destroyed);
			if (Application._quit && !_quitDone)
			{
				_quitDone = true;
				Scene.SendAll("OnApplicationQuit", null);
				PlayerPrefs.Save();
			}
		}

		/// <summary>Runs frames for that many game seconds, ~60 frames a game second.</summary>
		public static void RunFor(float seconds) { RunUntil(null, seconds); }

		/// <summary>Runs frames until the condition holds (true) or the game seconds run out (false).</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutGameSeconds)
		{
			double end = Clock + timeoutGameSeconds;
			while (true)
			{
				if (condition != null && condition()) return true;
				if (Clock >= end || _quitDone) return false;
				Pace();
			}
		}

		static void Pace()
		{
			double next = _lastFrame + 1.0 / 60;
			double wait = (next - Clock) / _speed;
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			Frame();
		}

		/// <summary>An active object by path from a root ("Root/Child/Leaf"), else the first active object whose path ends so; null when none.</summary>
		public static GameObject Find(string path)
		{
			return Scene.Find(path.TrimStart('/'), true) ?? Scene.Find(path.TrimStart('/'), false);
		}

		static GameObject Get(string path)
		{
			GameObject g = Find(path);
			if (g == null) throw new ArgumentException("no active object at " + path);
			return g;
		}

		/// <summary>A click on the object: OnMouseExit (to the one hovered before), OnMouseEnter, OnMouseOver, OnMouseDown in one frame, OnMouseUp and OnMouseUpAsButton in the next.
		/// On an object without a collider the mouse goes down and up over it and, as in Unity, nothing is hit; one that wants mouse messages needs its collider.</summary>
		public static void Click(string path) { Click(Get(path)); }

		public static void Click(GameObject g)
		{
			Collider collider = g.GetComponent<Collider>();
			if (collider == null && g.GetComponents<MonoBehaviour>().Any(c => Scene.Has(c, "OnMouseDown") || Scene.Has(c, "OnMouseUp") || Scene.Has(c, "OnMouseUpAsButton")))
				throw new ArgumentException("no collider on " + g.name);
			Frame(() =>
			{
				Input._hit = collider != null ? g : null;
				Input._mDown[0] = Input._mHeld[0] = true;
				Input.mousePosition = ScreenAt(g);
				if (collider == null || !collider.enabled) return;
				if (_hover != (object)g)
				{
					if (_hover) Mouse(_hover, "OnMouseExit");
					Mouse(g, "OnMouseEnter");
				}
				_hover = _pressed = g;
				Mouse(g, "OnMouseOver");
				Mouse(g, "OnMouseDown");
			}, null);
			Frame(() =>
			{
				Input._hit = collider != null ? g : null;
				Input._mHeld[0] = false;
				Input._mUp[0] = true;
				if (_pressed != (object)g || !_pressed) return;
				_pressed = null;
				Mouse(g, "OnMouseUp");
				Mouse(g, "OnMouseUpAsButton");
			}, null);
		}

		static void Mouse(GameObject g, string message) { Scene.Send(new[] { g }, message, null, SendMessageOptions.DontRequireReceiver); }

		static Vector3 ScreenAt(GameObject g)
		{
			Camera cam = Camera.main;
			return cam != null ? cam.WorldToScreenPoint(g.transform.position) : new Vector3(Screen.width / 2, Screen.height / 2, 0);
		}

		/// <summary>A drag: pressed over one object as in a click, moved over the other in the next frame, released there in the third (OnMouseUp to the pressed object; OnMouseUpAsButton only when released over it).</summary>
		public static void Drag(string from, string to) { Drag(Get(from), Get(to)); }

		public static void Drag(GameObject g, GameObject t)
		{
			Frame(() => { Input._hit = g; Input._mDown[0] = Input._mHeld[0] = true; Input.mousePosition = ScreenAt(g); _hover = _pressed = g; Mouse(g, "OnMouseDown"); }, null);
			Frame(() => { Input._hit = t; Input.mousePosition = ScreenAt(t); }, null);
			Frame(() =>
			{
				Input._hit = t;
				Input._mHeld[0] = false;
				Input._mUp[0] = true;
				_pressed = null;
				Mouse(g, "OnMouseUp");
				if (t == g) Mouse(g, "OnMouseUpAsButton");
			}, null);
		}

		/// <summary>Text into an input box: its components' next OnGUI gets it from GUI.TextField/PasswordField; a component with a public string `text` and no OnGUI gets it assigned. Runs a frame.</summary>
		public static void Type(string path, string text)
		{
			GameObject g = Get(path);
			bool taken = false;
			foreach (Component c in g._comps)
			{
				if (Scene.Has(c, "OnGUI")) { taken = true; continue; }
				MemberInfo m = TextMember(c.GetType(), true);
				if (m is FieldInfo) { ((FieldInfo)m).SetValue(c, text); taken = true; }
				else if (m is PropertyInfo) { ((PropertyInfo)m).SetValue(c, text); taken = true; }
			}
			if (!taken) throw new ArgumentException(path + " takes no text");
			GUI._typedInto = g;
			GUI._typed = text;
			Frame();
			GUI._typedInto = null;
		}

		/// <summary>A key pressed for one frame (GetKeyDown, an OnGUI KeyDown event) and released in the next (GetKeyUp).</summary>
		public static void Key(KeyCode key)
		{
			Frame(() => Input._down.Add(key), () => GUI.Pass(EventType.KeyDown, key));
			Frame(() => Input._up.Add(key), null);
		}

		static MemberInfo TextMember(Type t, bool writable)
		{
			foreach (string n in new[] { "text", "Text" })
			{
				FieldInfo f = t.GetField(n, BindingFlags.Instance | BindingFlags.Public);
				if (f != null && f.FieldType == typeof(string) && (!writable || !f.IsInitOnly)) return f;
				PropertyInfo p = t.GetProperty(n, BindingFlags.Instance | BindingFlags.Public);
				if (p != null && p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 && (writable ? p.CanWrite : p.CanRead)) return p;
			}
			return null;
		}

		/// <summary>The active objects, one a line, two spaces of indent a level: `Name : Comp1, Comp2` and the texts they display as ` "..."`.</summary>
		public static string Show()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject g in Scene.Roots.ToArray()) Show(g, 0, sb);
			return sb.ToString();
		}

		static void Show(GameObject g, int depth, StringBuilder sb)
		{
			if (!g._active || (g.hideFlags & HideFlags.HideInHierarchy) != 0) return;
			sb.Append(' ', depth * 2).Append(g._name);
			List<string> names = new List<string>(), texts = new List<string>();
			foreach (Component c in g._comps)
			{
				if (c is Transform) continue;
				names.Add(c.GetType().Name);
				MemberInfo m = TextMember(c.GetType(), false);
				string s = null;
				try { s = m is FieldInfo ? (string)((FieldInfo)m).GetValue(c) : m is PropertyInfo ? (string)((PropertyInfo)m).GetValue(c) : null; } catch (Exception) { }
				s = string.IsNullOrEmpty(s) ? null : " \"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
				if (s != null && !texts.Contains(s)) texts.Add(s);
			}
			if (names.Count > 0) sb.Append(" : ").Append(string.Join(", ", names));
			sb.Append(string.Concat(texts)).Append('\n');
			foreach (Transform t in g._t._children.ToArray()) Show(t._go, depth + 1, sb);
		}

		/// <summary>One typed command: click &lt;path&gt;, type &lt;path&gt; &lt;text&gt;, key &lt;KeyCode&gt;, wait &lt;seconds&gt;, show, quit. False on quit or after Application.Quit.</summary>
		public static bool Execute(string line, TextWriter output)
		{
			if (_away)
			{
				_away = false;
				Scene.SendAll("OnApplicationFocus", true);
			}
			line = line.Trim();
			if (line.Length == 0) return !_quitDone;
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			try
			{
				switch (cmd)
				{
					case "click": Click(Unquote(rest)); break;
					case "type":
						string path = rest, text = "";
						if (rest.StartsWith("\"")) { int q = rest.IndexOf('"', 1); path = rest.Substring(1, q - 1); text = rest.Substring(q + 1); }
						else if ((sp = rest.IndexOf(' ')) >= 0) { path = rest.Substring(0, sp); text = rest.Substring(sp + 1); }
						Type(path, text.StartsWith(" ") ? text.Substring(1) : text);
						break;
					case "drag": sp = rest.LastIndexOf(' '); Drag(Unquote(rest.Substring(0, sp).Trim()), Unquote(rest.Substring(sp + 1))); break;
					case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
					case "wait": RunFor(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
					case "show": output.Write(Show()); break;
					case "quit": return false;
					default: output.WriteLine("unknown command: " + cmd); break;
				}
			}
			catch (Exception e) { output.WriteLine("error: " + e.Message); }
			return !_quitDone;
		}

		static string Unquote(string s) { return s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s; }

		/// <summary>The interactive player: frames run ~60 a second on this thread; lines read on a background thread are executed between frames; ends on quit, Application.Quit or end of input.</summary>
		public static void Run(TextReader input, TextWriter output)
		{
			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			bool eof = false;
			Thread reader = new Thread(() =>
			{
				string l;
				while ((l = input.ReadLine()) != null) lines.Enqueue(l);
				eof = true;
			});
			reader.IsBackground = true;
			reader.Start();
			TextWriter old = Debug.Out;
			Debug.Out = output;
			try
			{
				while (!_quitDone)
				{
					string l;
					bool go = true;
					while (go && lines.TryDequeue(out l)) go = Execute(l, output);
					if (!go || eof && lines.IsEmpty) break;
					Pace();
				}
				Application.Quit();
				EndOfFrame();
				output.Flush();
			}
			finally { Debug.Out = old; }
		}
	}

	internal static class Levels
	{
		internal static AsyncOperation Pending;
		static string _name;
		static bool _additive;

		static string Dir { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "Levels"); } }

		// Level indices: 0 is Menu, then the other level files by name.
		static List<string> Order()
		{
			List<string> l = new List<string>();
			if (Directory.Exists(Dir)) foreach (string f in Directory.GetFiles(Dir, "*.prefab")) l.Add(Path.GetFileNameWithoutExtension(f));
			l.Sort(StringComparer.Ordinal);
			l.Remove("Menu");
			l.Insert(0, "Menu");
			return l;
		}

		internal static AsyncOperation Request(string name, bool additive)
		{
			_name = name; _additive = additive;
			return Pending = new AsyncOperation();
		}

		internal static void LoadPending()
		{
			AsyncOperation op = Pending;
			if (op == null) return;
			Pending = null;
			string file = _name == null ? null : Path.Combine(Dir, _name + ".prefab");
			if (file == null || !File.Exists(file))
			{
				Debug.LogError("Level '" + _name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				op.isDone = true;
				return;
			}
			if (!_additive) foreach (GameObject g in Scene.Roots.ToArray()) if (!g._persistent) Scene.DestroyNow(g);
			List<GameObject> roots = Scene.CloneTrees(Views.Parse(File.ReadAllText(file), file), new Dictionary<Object, Object>());
			int index = Order().IndexOf(_name);
			Application.loadedLevelName = _name;
			foreach (GameObject g in roots) Scene.Refresh(g);
			op.isDone = true;
			Scene.SendAll("OnLevelWasLoaded", index);
		}
	}
}
