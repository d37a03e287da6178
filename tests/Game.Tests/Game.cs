// Test helper: runs the game in-process as the start does, on a fresh engine and a fresh player, with the
// server stand-in started once for all tests on free loopback ports.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using CogNetwork;
using CogNetwork.DeckService;
using CogNetwork.Shared;
using Server = GameServerStandIn.Server;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	public static class Game
	{
		public const string Password = "secret1";
		/// <summary>
		/// One server for every test. Parallel test runs are disabled for the assembly, so lazy
		/// creation here is not raced.
		/// </summary>
		static Server _server;

		public static Server Server
		{
			get
			{
				// On first use, the server's addresses are published through the environment
				// variables the game reads.
				if (_server == null)
				{
					_server = Server.Start();
					Environment.SetEnvironmentVariable("COG_SERVER_URL", _server.Url);
					Environment.SetEnvironmentVariable("COG_CHAT_HOST", "127.0.0.1");
					Environment.SetEnvironmentVariable("COG_CHAT_PORT", _server.ChatPort.ToString());
					Environment.SetEnvironmentVariable("COG_CDN_URL", _server.Url + "cdn/");
				}
				return _server;
			}
		}

		/// <summary>A new player: no saved prefs, the game's lazy singletons dropped, the engine reset, then the first level.</summary>
		public static void Start(string level = "Menu")
		{
			// Touching Server starts it and sets its variables before any game code reads them.
			Server.ToString();
			// Each start gets its own data directory, so no saved prefs carry over between tests.
			Environment.SetEnvironmentVariable("COG_DATA_DIR", Path.Combine(Path.GetTempPath(), "cog-tests-" + Guid.NewGuid().ToString("N")));
			// A static field typed as its own class is taken to be a lazy singleton. Nulling it
			// makes the game build a new one. Readonly fields, consts and enum members are
			// skipped.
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
			// the content caches as a fresh client has them: empty, and the tutorial list not read yet
			foreach (FieldInfo f in typeof(CogDataManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
			{
				// The caches are cleared in place, not replaced.
				if (f.GetValue(null) is IDictionary d)
				{
					d.Clear();
				}
			}
			// Nulled so that the tutorial list is read again on first use.
			typeof(CogDataManager).GetField("_tutorialData", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Player.Reset();
			Player.LoadLevel(level);
			Player.Frame();
		}

		/// <summary>A unique account name for a test.</summary>
		public static string NewName(string prefix = "p")
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		/// <summary>Creates an account through the game's CreateUserRequest, then logs in through CogSession, as the dialogs do;
		/// returns after "cogUserLoggedIn", which follows the login's server properties and goals.</summary>
		public static string SignUpAndLogIn(string name = null)
		{
			name = name ?? NewName();
			bool created = false;
			// The listener is added before the request is sent, so the notification cannot arrive
			// unheard.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(new object(), "cogAccountCreated", d => created = true);
			CreateUserRequest create = new CreateUserRequest();
			create.name = name;
			create.password = Password;
			create.email = name + "@example.com";
			create.version = "1.0.10";
			CogNetworkController.Instance.Send(create);
			Until(() => created, "account " + name);
			LogIn(name);
			return name;
		}

		/// <summary>A new account that picked its starting faction through the game's ChooseDeckRequest, logged in again
		/// so that the menus load the deck it was given, as they do when the player comes back from the first tutorial.</summary>
		public static string NewPlayer(long factionId = 1)
		{
			string name = SignUpAndLogIn();
			ChooseDeckRequest choose = new ChooseDeckRequest();
			choose.factionId = factionId;
			CogNetworkController.Instance.Send(choose);
			// There is no client notification to wait for, so the server's state is polled until
			// the account has a deck.
			Until(() => { lock (Server.State) return Server.State.FindUser(name).Decks.Count > 0; }, "the starting deck");
			LogIn(name);
			return name;
		}

		public static void LogIn(string name)
		{
			bool done = false;
			// Registered before the login request, for the same reason as in SignUpAndLogIn.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(new object(), "cogUserLoggedIn", d => done = true);
			CogSession.Instance.RequestLogin(name, Password, true);
			Until(() => done, "the login of " + name);
		}

		public static void Run(float seconds)
		{
			Player.RunFor(seconds);
		}

		/// <summary>
		/// On timeout the test fails, and the message carries Player.Show() of the screen at that
		/// moment. The default 10 s allows up to 30 s.
		/// </summary>
		public static void Until(Func<bool> condition, string what, float seconds = 10f)
		{
			// The seconds are upper bounds; a loaded CI machine gets three times as long.
			Assert.True(Player.RunUntil(condition, seconds * 3), "timed out waiting for " + what + "\n" + Player.Show());
		}
	}
}
