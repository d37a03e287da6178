// Stands in for UnityEngine.Application, Time, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum LogType { Error, Warning = 2, Log, Exception }
	public enum RuntimePlatform { LinuxPlayer = 13 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback _log;
		internal static bool _quit;

		public static void RegisterLogCallback(LogCallback handler) { _log = handler; }

		public static string loadedLevelName { get; internal set; }
		public static void LoadLevel(string name) { Levels.Request(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Levels.Request(name, true); }

		// A web page opened takes the focus from the game until the player's next command.
		public static void ExternalEval(string script) { Debug.Log("[ExternalEval] " + script); StandIn.Player.LoseFocus(); }
		/// <summary>
		/// Only sets _quit and returns, where Unity's player quits the application.
		/// </summary>
		public static void Quit() { _quit = true; }

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string absoluteURL { get { return ""; } }
		/// <summary>
		/// A non-empty COG_DATA_DIR replaces the folder. Otherwise the folder lies under
		/// .local/share in the user's home, not under ~/.config/unity3d as Unity's Linux player
		/// uses.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string d = Environment.GetEnvironmentVariable("COG_DATA_DIR");
				return string.IsNullOrEmpty(d) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ConquestOfChampions") : d;
			}
		}
		public static int targetFrameRate { get; set; }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedTime { get { return time; } }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)Player.Clock; } }

		internal static void Reset() { time = deltaTime = 0; frameCount = 0; }
		static Time() { Reset(); }
	}

	public static class Debug
	{
		internal static TextWriter Out;
		[ThreadStatic] static bool _inCallback;

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception)
		{
			// The frames of the reflection call that delivered the message are left out.
			string printed = System.Text.RegularExpressions.Regex.Replace(exception.ToString(), @"\n\s*at System\.Reflection\.[^\n]*", "");
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, printed, exception.StackTrace);
		}

		static void Write(LogType type, object message) { string m = message == null ? "Null" : message.ToString(); Write(type, m, m, null); }

		static void Write(LogType type, string message, string printed, string stack)
		{
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			TextWriter w = Out ?? Console.Out;
			lock (typeof(Debug)) w.WriteLine(prefix + printed);
			if (_inCallback) return;
			_inCallback = true;
			try
			{
				if (Application._log != null && Player.OnFrameThread) Application._log(message, UnityStack(stack ?? Environment.StackTrace), type);
			}
			catch (Exception e) { lock (typeof(Debug)) w.WriteLine("Exception: log callback: " + e); }
			finally { _inCallback = false; }
		}

		// The stack as Unity hands it to the log callbacks: a frame a line, "Ns.Class.Method (args)", not .NET's "   at Ns.Class.Method(args) in file:line N".
		static string UnityStack(string stack) { return System.Text.RegularExpressions.Regex.Replace(stack, @"^\s*at (\S+?)\((.*?)\)(?: in .*)?\r?$", "$1 ($2)", System.Text.RegularExpressions.RegexOptions.Multiline); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> _prefs;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Prefs { get { if (_prefs == null) Load(); return _prefs; } }

		internal static void Load()
		{
			_prefs = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					string raw = p.Value.GetRawText();
					// A JSON string loads as a string, a number with no '.', 'e' or 'E' as an int,
					// and any other number as a float. So 7 loads as an int and 7.5 as a float.
					if (p.Value.ValueKind == JsonValueKind.String) _prefs[p.Name] = p.Value.GetString();
					else if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0) _prefs[p.Name] = p.Value.GetInt32();
					else _prefs[p.Name] = p.Value.GetSingle();
				}
		}

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> p in Prefs)
					{
						w.WritePropertyName(p.Key);
						if (p.Value is string) w.WriteStringValue((string)p.Value);
						else if (p.Value is int) w.WriteNumberValue((int)p.Value);
						else { string f = ((float)p.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture); w.WriteRawValue(f.IndexOfAny(new[] { '.', 'E' }) < 0 ? f + ".0" : f); }
					}
					w.WriteEndObject();
				}
				File.WriteAllBytes(FilePath, ms.ToArray());
			}
		}

		static T Get<T>(string key, T defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Prefs[key] = value; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
	}
}
