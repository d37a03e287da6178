/*
 * Checks that the game reports analytics events and player milestones to the server. Events copies
 * the server's recorded events for one user and event name under the state lock, and the tests
 * poll it until the expected count arrives. LoggedIn either signs up a new account or logs back in
 * as a given one, so a test can restart the game and return as the same user.
 */
using System.Linq;
using System.Threading;
using CogNetwork;
using Event = GameServerStandIn.Event;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AnalyticsTests
	{
		/// <summary>
		/// The id is resolved first, and the matches are copied to an array inside the lock, so
		/// callers count and index it after the lock is released.
		/// </summary>
		static Event[] Events(string user, string name)
		{
			lock (Game.Server.State)
			{
				long id = Game.Server.State.FindUser(user).Id;
				return Game.Server.State.Events.Where(e => e.UserId == id && e.Name == name).ToArray();
			}
		}

		internal static string LoggedIn(string name = null)
		{
			// A null name means a fresh account made by signing up.
			if (name == null) return Game.SignUpAndLogIn();
			Game.LogIn(name);
			return name;
		}

		[Fact]
		public void LoginAndTheSessionTimeAreReported()
		{
			Game.Start();
			string name = Game.SignUpAndLogIn();
			Game.Until(() => Events(name, "SESSION.LOGIN.SUCCESS").Length == 1, "login event");
			Assert.Equal("LinuxPlayer", Events(name, "SESSION.LOGIN.SUCCESS")[0].Data["dataString1"].ToString());
			Game.Run(2);
			// Quitting is what should report the session time. SpinWait polls on the test thread
			// for up to 5000 ms rather than running game frames.
			Application.Quit();
			Game.Run(0.1f);
			Assert.True(SpinWait.SpinUntil(() => Events(name, "GamePlay.Session.Time").Length == 1, 5000), "session time");
			// The game ran for 2 seconds before quitting, so at least 2 is expected.
			Assert.True((long)Events(name, "GamePlay.Session.Time")[0].Data["dataLong1"] >= 2);
		}

		[Fact]
		public void MilestonesAreSentOnceLocallyPerDeviceAndPerAccountOnTheServer()
		{
			Game.Start();
			string name = LoggedIn();
			// The local milestone is sent twice but must produce only one event.
			CogEventController.Instance.DispatchLocalMilestone("CreateUserDialog");
			CogEventController.Instance.DispatchLocalMilestone("CreateUserDialog");
			CogEventController.Instance.DispatchPlayerMilestone("First.Friend.Request");
			// The server must record the milestone on the account before the repeat, so the repeat
			// is judged against that record.
			Game.Until(() => { lock (Game.Server.State) return Game.Server.State.FindUser(name).Values.ContainsKey("Player.Progress.First.Friend.Request"); }, "server-side milestone bit");
			CogEventController.Instance.DispatchPlayerMilestone("First.Friend.Request");
			// After a restart and a new login, the same player milestone must still yield no
			// second event.
			Game.Start();
			LoggedIn(name);
			CogEventController.Instance.DispatchPlayerMilestone("First.Friend.Request");
			Game.Run(1);
			Assert.Single(Events(name, "Player.Progress.CreateUserDialog"));
			Assert.Single(Events(name, "Player.Progress.First.Friend.Request"));
		}
	}
}
