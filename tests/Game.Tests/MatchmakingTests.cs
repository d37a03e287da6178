/*
 * These tests cover joining and leaving the matchmaking queues from the current games menu. Queue
 * clicks the ranked button, picks AsyncButton or SyncButton and confirms the offered hero. Queued
 * counts the player's entries in the server's queue for a game type, and in these tests type 1
 * goes with AsyncButton and type 101 with SyncButton. A second player made with Rival.New enters
 * the same type over HTTP to make a match. Where a test clears the queue first, nothing left by
 * earlier set-up can be matched.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.MatchesTests;

namespace Game.Tests
{
	/// <summary>Hero selection, the ranked and the timed queue; the second player queues through the server.</summary>
	public class MatchmakingTests
	{
		/// <summary>
		/// The confirm button of hero selection, awaited and clicked by Queue.
		/// </summary>
		const string Confirm = "DeckSelection(Clone)/SelectYourHero/HeroSelection/ConfirmButton";

		static void Queue(string type)
		{
			Player.Click(Menu + "CurrentGamesContent/BottomHalf/RankedButton");
			Player.Click("RankedGameTypeDialog(Clone)/DialogBox/" + type);
			Game.Until(() => Active(Confirm), "the heroes");
			// A short wait lets the heroes settle before confirming.
			Game.Run(0.2f);
			Player.Click(Confirm);
		}

		static int Queued(string name, int type)
		{
			// Counts the queue entries of that user for that type, so a duplicate entry would show
			// as 2.
			return Server(s => s.Queue.Count(q => q.UserId == s.FindUser(name).Id && q.TypeId == type));
		}

		[Fact]
		public void RankedQueueThenAMatchOpensTheGame()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Server(s => { s.Queue.Clear(); return 0; });
			OpenCurrentGames(name);
			Queue("AsyncButton");
			Game.Until(() => Active("GameListing_InQueue(Clone)"), "the queued listing");
			Shows("Entered matchmaking queue.");
			Assert.Equal(1, Queued(name, 1));
			// The second player queues the same untimed type with deck 2, which makes the match.
			Rival.New(2).Send("mms/enter-matchmaker", new { deckId = 2, gameTypeId = 1 });
			Game.Until(() => Active("MatchFoundDialog(Clone)"), "the match");
			Player.Click("MatchFoundDialog(Clone)/DialogBox/ConfirmContent/OKButton");
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the game's map", 20);
			Assert.Equal(Server(s => s.Games.Single(g => g.Of(s.FindUser(name).Id) != null).Id), CogGameManager.Instance.GameId);
			// The player queued first and, in these tests, moves first.
			Assert.True(CogGameManager.Instance.CurrentPlayer);
		}

		[Fact]
		public void LeavingTheQueueFromItsListing()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Server(s => { s.Queue.Clear(); return 0; });
			// The player is queued over HTTP, so the queue listing is already there when the menu
			// opens.
			Rival.Of(name).Send("mms/enter-matchmaker", new { deckId = 1, gameTypeId = 1 });
			OpenCurrentGames(name, 1);
			Player.Click("GameListing_InQueue(Clone)/CurrentContent/ForfeitButton");
			Shows("You have successfully left the queue");
			Assert.Equal(0, Queued(name, 1));
			Game.Until(() => !Active("GameListing_InQueue(Clone)"), "the listing to go");
			Shows("You have no current games.");
		}

		[Fact]
		public void TooManyActiveGamesRefusesTheQueue()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			OpenCurrentGames(name);
			int max = Server(s => s.MaxActiveGames);
			// The assignment's value becomes Server's result. The limit is restored in finally
			// even if a wait above fails, so later tests keep the server's limit.
			Server(s => s.MaxActiveGames = 0);
			try
			{
				Queue("AsyncButton");
				Shows("Unable to Enter Queue");
				Shows("You have exceeded the number of untimed ranked games allowed.");
			}
			finally
			{
				Server(s => s.MaxActiveGames = max);
			}
			// The refusal leaves no entry in the queue and no queue listing.
			Assert.Equal(0, Queued(name, 1));
			Assert.False(Active("GameListing_InQueue(Clone)"));
		}

		[Fact]
		public void TimedQueueWaitsThenTheMatchLoadsTheGame()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Server(s => { s.Queue.Clear(); return 0; });
			OpenCurrentGames(name);
			Queue("SyncButton");
			Game.Until(() => Active(Menu + "CurrentGamesContent/WaitingContent"), "the timed wait");
			Shows("Waiting in the ranked queue...");
			// While the timed wait shows, the list of games is hidden.
			Assert.False(Active(Menu + "CurrentGamesContent/TopHalf/DragArea"));
			Assert.Equal(1, Queued(name, 101));
			// A second player on the timed type 101 makes the match, and the game then loads
			// without a match-found dialog.
			Rival.New(2).Send("mms/enter-matchmaker", new { deckId = 2, gameTypeId = 101 });
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the game's map", 20);
			Assert.Equal(CogConstants.GameType.RankedQuick, CogGameManager.Instance.CurrentGameType);
			Assert.True(CogGameManager.Instance.TimedGame);
		}

		[Fact]
		public void LeavingTheTimedQueue()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Server(s => { s.Queue.Clear(); return 0; });
			OpenCurrentGames(name);
			Queue("SyncButton");
			Game.Until(() => Active(Menu + "CurrentGamesContent/WaitingContent/LeaveQueueButton"), "the timed wait");
			Player.Click(Menu + "CurrentGamesContent/WaitingContent/LeaveQueueButton");
			Game.Until(() => !Active(Menu + "CurrentGamesContent/WaitingContent"), "the wait to end");
			Assert.Equal(0, Queued(name, 101));
			Assert.True(Active(Menu + "CurrentGamesContent/TopHalf/DragArea"));
		}
	}
}
