/*
 * Checks two things about script exceptions. One reaches the server as an Error.Exception event
 * tied to the logged-in user, with its stack. After failed submissions, reporting stops until the
 * next login. Crash adds a game object whose Faulty script throws on its first frame, then runs
 * the engine briefly. Reports reads matching events from the server state under its lock.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Event = GameServerStandIn.Event;

namespace Game.Tests
{
	public class ErrorsTests
	{
		// a script that fails on its first frame, as a fault in any of the game's scripts would
		class Faulty : MonoBehaviour
		{
			public string Message;
			void Start() { throw new InvalidOperationException(Message); }
		}

		static void Crash(string message)
		{
			new GameObject("Faulty").AddComponent<Faulty>().Message = message;
			Game.Run(0.1f);
		}

		static Event[] Reports(string message)
		{
			// Matching on the message inside dataString1 separates this test's events from others,
			// since each test gets a fresh name from Game.NewName.
			lock (Game.Server.State) return Game.Server.State.Events.Where(e => e.Name == "Error.Exception" && e.Data["dataString1"].ToString().Contains(message)).ToArray();
		}

		[Fact]
		public void AnExceptionInAScriptIsReportedWithItsStack()
		{
			Game.Start();
			string name = AnalyticsTests.LoggedIn();
			string message = Game.NewName("boom");
			Crash(message);
			Game.Until(() => Reports(message).Length == 1, "the report");
			Event report = Reports(message)[0];
			lock (Game.Server.State) Assert.Equal(Game.Server.State.FindUser(name).Id, report.UserId);
			Assert.Equal("InvalidOperationException: " + message, report.Data["dataString1"].ToString());
			Assert.StartsWith("Game.Tests.ErrorsTests.Faulty.Start ()", report.Data["dataText"].ToString());
			Assert.Equal("Game.Tests.ErrorsTests.Faulty.Start", report.Data["dataString2"].ToString());
		}

		[Fact]
		public void ReportsStopAfterFailedSubmissionsUntilTheNextLogin()
		{
			Game.Start();
			string name = AnalyticsTests.LoggedIn();
			string message = Game.NewName("down");
			string server = Environment.GetEnvironmentVariable("COG_SERVER_URL");
			// Port 1 on loopback makes every submission fail. The finally block restores the URL
			// and the speed even if a step throws, so later tests still reach the server.
			Environment.SetEnvironmentVariable("COG_SERVER_URL", "http://127.0.0.1:1/");
			UnityEngine.StandIn.Player.Speed = 10;
			try
			{
				for (int i = 0; i < 5; i++) Crash(message);
				Game.Run(10);
			}
			finally
			{
				Environment.SetEnvironmentVariable("COG_SERVER_URL", server);
				UnityEngine.StandIn.Player.Speed = 1;
			}
			Crash(message + "-after");
			Game.Run(1);
			// Contains also matches the "-after" message, so this proves that message was not sent
			// either, even though the server address was already restored.
			Assert.Empty(Reports(message));
			// A new login of the same user lets reports flow again.
			AnalyticsTests.LoggedIn(name);
			Crash(message + "-again");
			Game.Until(() => Reports(message + "-again").Length == 1, "a report after the login");
		}
	}
}
