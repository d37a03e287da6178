// Test helper: runs the game in-process as the start does, on a fresh engine and a fresh player.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public static class Game
	{
		/// <summary>A new player: no saved prefs, the game's lazy singletons dropped, the engine reset, then the first level.</summary>
		public static void Start(string level = "Menu")
		{
			string data = Path.Combine(Path.GetTempPath(), "cog-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("COG_DATA_DIR", data);
			foreach (Type type in typeof(CogMonoBehaviour).Assembly.GetTypes())
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
				{
					if (field.FieldType == type && !field.IsInitOnly && !field.IsLiteral && !type.IsEnum)
					{
						field.SetValue(null, null);
					}
				}
			}
			Player.Reset();
			Player.LoadLevel(level);
		}

		public static void Run(float seconds)
		{
			Player.RunFor(seconds);
		}

		public static void Until(Func<bool> condition, string what, float seconds = 10f)
		{
			Assert.True(Player.RunUntil(condition, seconds), "timed out waiting for " + what + "\n" + Player.Show());
		}
	}
}
