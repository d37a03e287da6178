// Tests of online combat: turns submitted and replayed between two accounts, a timed turn watched live,
// retry, the HUD, forfeit and the game-over modal. Both accounts are played by the game, one session after the other.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.MatchesTests;

namespace Game.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so the constructor sets Player.Speed to 4 before
	/// every test and Dispose sets it back to 1 afterwards. This also resets the timed test that
	/// raises the speed to 20. Each test makes its own game with NewGame and plays both accounts in
	/// turn through Become.
	/// </summary>
	public class OnlineTests : IDisposable
	{
		public OnlineTests() { Player.Speed = 4; }
		public void Dispose() { Player.Speed = 1; }

		/// <summary>
		/// Path prefix shared by the buttons and labels of the in-game options dialog, used by the
		/// HUD and forfeit tests.
		/// </summary>
		const string Options = "InGameOptionsDialog(Clone)/DialogBox/";
		static CogGamePhaseController Phase { get { return CogGamePhaseController.Instance; } }
		static CogCombatController Combat { get { return CogCombatController.Instance; } }

		/// <summary>A game of the logged-in player (Stonehold, moves first) against a new Briarwood account, both decks cut to
		/// their faction's eight cards (two of each) so that the first hand holds a soldier.</summary>
		static long NewGame(out Rival me, out Rival a, int type = 1)
		{
			Game.Start();
			// me is a new logged-in player wrapped as a Rival, so it can also send server
			// requests; a is a second, fresh account.
			me = Rival.Of(Game.NewPlayer(1));
			a = Rival.New(2);
			foreach (Rival r in new[] { me, a })
			{
				// The first item id is 11 for me and 21 for the rival, so each deck gets ids first
				// to first+3 twice, e.g. 11,11,12,12,13,13,14,14. The deck id is read from the
				// server: the first deck of that user.
				long first = r == me ? 11 : 21, deckId = Server(s => s.User(r.Id).Decks[0].Id);
				r.Send("ds/save", new { deckId, itemIds = new[] { first, first, first + 1, first + 1, first + 2, first + 2, first + 3, first + 3 }, inventoryIds = new long[0] });
			}
			// The matchmaking queue is emptied so that only the two entries that follow are
			// waiting in it.
			Server(s => { s.Queue.Clear(); return 0; });
			// Both accounts enter with the same game type: 1 by default, or 101 in the timed
			// tests.
			me.Send("mms/enter-matchmaker", new { deckId = 1, gameTypeId = type });
			a.Send("mms/enter-matchmaker", new { deckId = 2, gameTypeId = type });
			// The id returned is the last game on the server, read after both entries were sent.
			return Server(s => s.Games.Last().Id);
		}

		/// <summary>
		/// Restarting the game and logging in under r's name is how one process plays both sides of
		/// a game, one session after the other.
		/// </summary>
		static void Become(Rival r)
		{
			Game.Start();
			Game.LogIn(r.Name);
		}

		// Play on the game's listing, then wait for the map to be set up (keeping the first hand).
		static void Open(Rival me, Rival opponent)
		{
			OpenCurrentGames(me.Name, 1);
			Game.Until(() => Listing(opponent.Name) != null, "the game's listing");
			// The play button is reached through the listing's own transform path, because
			// listings are only told apart by the opponent's name.
			Player.Click(Path(Listing(opponent.Name).transform) + "/CurrentContent/PlayButton");
			Ready();
		}

		static void Ready()
		{
			// Waits up to 60 for the phase controller to exist, finish loading and any playback,
			// and stand in either the Assault or the Waiting phase.
			Game.Until(() => Phase != null && !Phase.Loading && !Phase.InPlayback && (Phase.currentPhase == CogGamePhaseController.Phase.Assault || Phase.currentPhase == CogGamePhaseController.Phase.Waiting), "the map's assault or waiting", 60);
			// Half a second gives the redraw dialog time to appear before it is checked for.
			Game.Run(0.5f);
			// Keeping the hand keeps the first hand drawn from the cut deck, which the tests rely
			// on to hold a soldier.
			if (Player.Find("RedrawDialog(Clone)") != null) Player.Click("RedrawDialog(Clone)/DialogBox/KeepButton");
		}

		static T Stored<T>(long gameId, Func<GameServerStandIn.Game, T> read)
		{
			// Single throws unless exactly one game on the server has that id.
			return Server(s => read(s.Games.Single(g => g.Id == gameId)));
		}

		static void EndTurn(long gameId, int turns)
		{
			Player.Click("NextPhaseButton");
			// turns is the total the server should hold after this click, e.g. 1 after the first
			// player's turn and 2 after the reply; the wait allows up to 30.
			Game.Until(() => Stored(gameId, g => g.Turns.Count) == turns, "turn " + turns + " on the server", 30);
		}

		// A click on the unit where it stands (its selection tile), then on the hero tile at x, y. (After a card's use the units
		// are selectable again only once the empty map is clicked, which the player loop cannot do: tests move first.)
		static void MoveHero(CogCombatPlayerController player, int x, int y)
		{
			// The selection tile is the one whose source is this player's hero; clicking it shows
			// the hero's move tiles.
			Player.Click(CogMapController.showingTiles.Find(t => t is CogUnitSelectionTile && t.source == player.hero).gameObject);
			// Picks the offered hero tile whose CurrentTile equals (x, y); Find returns null if
			// that tile is not offered, and the click then fails.
			Player.Click(CogMapController.showingHeroTiles.Find(t => t.CurrentTile == new Vector2(x, y)).gameObject);
			Game.Until(() => player.hero.GetTile() == new Vector2(x, y), "the hero's move");
		}

		// The card dragged from the hand onto the first spawn tile offered.
		static void Deploy(CogCombatPlayerController player, string cardId)
		{
			CogCombatCardBehavior card = CombatTests.Card(player, cardId);
			// Clicking the card first makes the map show its spawn tiles, so the tile lookup below
			// finds one.
			CombatTests.Click(card);
			GameObject tile = CogMapController.showingTiles.Find(t => t is CogTargetSpawnSoldierTile).gameObject;
			Game.Run(0.5f);
			Player.Drag(card.gameObject, tile);
			// The deploy is done once any unit on the map carries that card id.
			Game.Until(() => Combat.GetAllUnits().Exists(u => u.UnitData.CardID == cardId), "the " + cardId);
		}

		// What stands on the map: card, tile, hit points and side of each unit.
		static string Units()
		{
			// Units are ordered by instance id, so the same board gives the same string in both
			// sessions and can be compared across Become.
			return string.Join(" ", Combat.GetAllUnits().OrderBy(u => u.UnitInstanceId).Select(u => u.UnitData.CardID + "@" + u.GetTile() + ":" + u.GetCurrentHitPoints() + "/p" + u.ControllingPlayer.number));
		}

		[Fact]
		public void ATurnIsSubmittedThenReplayedOnTheOpponentsSideAndBack()
		{
			long gameId = NewGame(out Rival me, out Rival a);
			Open(me, a);
			MoveHero(Combat.playerOne, 4, 6);
			Deploy(Combat.playerOne, "stonehold_axeman");
			string mine = Units();
			EndTurn(gameId, 1);
			Game.Until(() => Active("CombatGui/WaitingModal/Background/WaitingContent"), "the waiting modal");
			// The server stored the first turn's delta, and it records the Deploy action.
			Assert.Contains("\"ActionType\":\"Deploy\"", Stored(gameId, g => g.Turns[0].Delta));
			// The player who ended the turn has one turn reward counted on the server.
			Assert.Equal(1, Stored(gameId, g => g.Of(me.Id).TurnRewards));

			Become(a);
			Open(a, me);
			// The opponent's replay of the first turn rebuilds exactly the board the first player
			// left.
			Assert.Equal(mine, Units());
			Assert.Equal("6", CombatTests.Text("CombatGui/UpperLeft/HandAmount/NumberLabel"));
			// After the replay it is player two's turn, with 10 action points.
			Assert.Equal(Combat.playerTwo, Phase.activePlayer);
			Assert.Equal(10, Phase.actionPoints);
			MoveHero(Combat.playerTwo, 10, 6);
			string theirs = Units();
			// The reply is the game's second stored turn.
			EndTurn(gameId, 2);

			Become(me);
			Open(me, a);
			// Replaying the reply on the first player's side gives the board player two left; the
			// turn counter then reads 3.
			Assert.Equal(theirs, Units());
			Assert.Equal(Combat.playerOne, Phase.activePlayer);
			Assert.Equal(3, Phase.Turn);
			Assert.Equal("8", CombatTests.Text("CombatGui/UpperRight/HandAmount/NumberLabel"));
		}

		[Fact]
		public void ATurnTheServerRefusesIsSentAgainThenOffersRetryAndExit()
		{
			long gameId = NewGame(out Rival me, out Rival a);
			Open(me, a);
			// the same account ends this turn on another device first
			me.Send("gs/submit-turn", new { gameId, gameState = "{}", gameDelta = "{}", productIds = new long[0] });
			Player.Click("NextPhaseButton");
			Game.Until(() => Active("GameOverModal(Clone)/FailureContent"), "the failure", 30);
			Shows("The game could not be finished.");
			// The server still holds only the one turn sent directly; the game's submit added
			// none.
			Assert.Equal(1, Stored(gameId, g => g.Turns.Count));
			Player.Click("GameOverModal(Clone)/FailureContent/ExitButton");
			// The exit button leads back to the menu level with the current games menu open.
			Game.Until(() => Application.loadedLevelName == "Menu" && Active("CurrentGamesMenu(Clone)"), "the current games", 20);
		}

		[Fact]
		public void ATimedTurnIsWatchedLiveFromItsUpdates()
		{
			// Game type 101 makes a timed game.
			long gameId = NewGame(out Rival me, out Rival a, 101);
			Open(me, a);
			// The turn clock starts at 1:59, read as the minutes label and the seconds label
			// joined by a colon.
			Assert.Equal("1:59", CombatTests.Text("CombatGui/Timer/MinutesLabel") + ":" + CombatTests.Text("CombatGui/Timer/SecondsLabel"));
			MoveHero(Combat.playerOne, 4, 6);
			Deploy(Combat.playerOne, "stonehold_axeman");
			string mine = Units();
			// In a timed game the turn sends updates while it is played: the server's activity
			// gains a Deploy entry before the turn ends.
			Game.Until(() => Stored(gameId, g => g.Activity.Any(x => x.Contains("\"ActionType\":\"Deploy\""))), "the turn's update", 10);
			List<string> updates = Stored(gameId, g => g.Activity.ToList());
			// The seconds have dropped below 59, so the clock has been counting.
			Assert.True(int.Parse(CombatTests.Text("CombatGui/Timer/SecondsLabel")) < 59);

			// the opponent in the map, as a timed match loads it, sees the updates played as they come
			Become(a);
			OpenCurrentGames(a.Name, 1);
			// The loading dialog is opened directly with the game id, the way a timed match loads
			// the map, instead of through the listing's play button.
			CogWindowController.Instance.OpenWindow("Menus/Dialogs/LoadingGameDialog", true, false).AddComponent<CogLoadGameDialog>().GameId = gameId;
			Ready();
			// The opponent waits without a timer, and the first player's hero still stands at its
			// start tile (2, 6).
			Assert.Equal(CogGamePhaseController.Phase.Waiting, Phase.currentPhase);
			Assert.False(Active("CombatGui/Timer"));
			Assert.Equal(new Vector2(2, 6), Combat.playerOne.hero.GetTile());
			// The updates saved earlier are sent again as the first player, and the opponent's map
			// must play them until its board matches.
			me.Send("gs/submit-update", new { gameId, lastActivity = updates });
			Game.Until(() => Units() == mine, "the opponent's moves", 30);
		}

		[Fact]
		public void ATimedTurnEndsItselfWhenItsClockRunsOut()
		{
			long gameId = NewGame(out Rival me, out Rival a, 101);
			Open(me, a);
			// At speed 20 the two-minute clock runs out within the 150 allowed.
			Player.Speed = 20;
			Game.Until(() => Stored(gameId, g => g.Turns.Count) == 1, "the turn to run out", 150);
			// The expired turn is submitted on its own, and the waiting modal follows.
			Game.Until(() => Active("CombatGui/WaitingModal/Background/WaitingContent"), "the waiting modal");
		}

		[Fact]
		public void RetryPutsTheTurnBackOnceAndTheOpponentSeesOnlyTheRetriedTurn()
		{
			long gameId = NewGame(out Rival me, out Rival a);
			Open(me, a);
			MoveHero(Combat.playerOne, 4, 6);
			Deploy(Combat.playerOne, "stonehold_axeman");
			// The deploy spent all the turn's gold.
			Assert.Equal(0, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			Player.Click("ReplayButton");
			// The retry replays the turn from its start: the hero back on (2, 6), and the Assault
			// phase outside playback.
			Game.Until(() => !Phase.InPlayback && Phase.currentPhase == CogGamePhaseController.Phase.Assault && Combat.playerOne.hero.GetTile() == new Vector2(2, 6), "the retried turn", 30);
			Assert.Null(Combat.GetAllUnits().Find(u => u.UnitData.CardID == "stonehold_axeman"));
			// The deployed axeman is gone and back in the hand, which holds 7 cards. Gold is back
			// to 2 and action points to 10.
			Assert.Equal(7, Combat.playerOne.deckController.GetHand().Count);
			Assert.Equal(2, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			Assert.Equal(10, Phase.actionPoints);

			// one retry a turn: the button does nothing now
			MoveHero(Combat.playerOne, 3, 6);
			// A second retry in the same turn is ignored: two seconds later the hero still stands
			// at (3, 6).
			Player.Click("ReplayButton");
			Game.Run(2);
			Assert.Equal(new Vector2(3, 6), Combat.playerOne.hero.GetTile());
			string mine = Units();
			EndTurn(gameId, 1);
			// The stored delta records the ResetTurn action.
			Assert.Contains("\"ActionType\":\"ResetTurn\"", Stored(gameId, g => g.Turns[0].Delta));

			Become(a);
			Open(a, me);
			// Replaying that delta gives the opponent the board as it stood after the retry.
			Assert.Equal(mine, Units());
		}

		[Fact]
		public void TheHudPagesTheHandSwitchesTabsAndLeavesFromTheOptions()
		{
			NewGame(out Rival me, out Rival a);
			Open(me, a);
			CogDragArea hand = CogCombatGuiController.Instance.dragArea;
			Assert.False(hand.entryOffToRight);
			// Buying an extra card overflows the hand, so an entry lies off to the right of the
			// drag area.
			Player.Click("ExtraCardButton");
			Player.Click("ExtraCardModal(Clone)/DialogBox/ConfirmButton");
			Game.Until(() => hand.entryOffToRight, "a card off to the right");
			// The arrows page the hand: right hides entries to the left, and left brings the first
			// page back.
			Player.Click("CombatGui/Deck/RightArrow");
			Game.Until(() => hand.entryOffToLeft && !hand.entryOffToRight, "the hand paged right");
			Player.Click("CombatGui/Deck/LeftArrow");
			Game.Until(() => !hand.entryOffToLeft && hand.entryOffToRight, "the hand paged back");

			Player.Click("GraveyardButton");
			// The graveyard tab hides the hand's drag area. Chat and battle log are separate tabs,
			// and only one of them is shown at a time.
			Assert.False(Active("CombatGui/Deck/DragArea"));
			Player.Click("Deck/Chat/ChatButton");
			Assert.True(Active("BattleLog/ChatGui"));
			Player.Click("BattleLogButton");
			Assert.True(Active("BattleLog/BattleLogGui"));
			Assert.False(Active("BattleLog/ChatGui"));
			Player.Click("HandButton");
			Assert.True(Active("CombatGui/Deck/DragArea"));

			Player.Click("OptionsButton");
			Player.Click(Options + "SoundButton");
			// One click turns sound off and the label reads Off; the second click turns it back on
			// before leaving.
			Assert.Equal("Off", CombatTests.Text(Options + "SoundButton/Label"));
			Player.Click(Options + "SoundButton");
			Player.Click(Options + "LeaveButton");
			Game.Until(() => Application.loadedLevelName == "Menu", "the menu", 20);
		}

		[Fact]
		public void ForfeitFromTheOptionsEndsTheGameAndReturnsToTheCurrentGames()
		{
			long gameId = NewGame(out Rival me, out Rival a);
			Open(me, a);
			Player.Click("OptionsButton");
			Player.Click(Options + "ForfeitButton");
			Player.Click("ForfeitDialog(Clone)/DialogBox/ConfirmContent/OKButton");
			Game.Until(() => Active("ForfeitDialog(Clone)/DialogBox/ResponseContent"), "the forfeit answer");
			Shows("You forfeited the game.");
			// The server records the player as the one who forfeited, and the opponent as the
			// winner.
			Assert.Equal(me.Id, Stored(gameId, g => g.ForfeitedBy));
			Assert.Equal(a.Id, Stored(gameId, g => g.WinnerId));
			Player.Click("ForfeitDialog(Clone)/DialogBox/ResponseContent/OKButton");
			// Closing the answer returns to the menu level's current games.
			Game.Until(() => Application.loadedLevelName == "Menu" && Active("CurrentGamesMenu(Clone)"), "the current games", 20);
		}

		[Fact]
		public void TheOpponentsForfeitDuringTheGameShowsTheWin()
		{
			long gameId = NewGame(out Rival me, out Rival a);
			Open(me, a);
			// The opponent forfeits through the server while the game is open, and the modal
			// appears without any input from the player.
			a.Send("gs/forfeit-game", new { gameId });
			Game.Until(() => Active("GameOverModal(Clone)/SuccessContent"), "the game-over modal", 20);
			Shows("Victorious!");
			Shows("Your opponent forfeited.");
			// Showing the win also acknowledged the game on the server for the player.
			Assert.True(Stored(gameId, g => g.Of(me.Id).Acknowledged));
		}

		[Fact]
		public void AWinEndsTheGameOnTheServerAndTheLoserSeesTheDefeatOnOpening()
		{
			long gameId = NewGame(out Rival me, out Rival a);
			Open(me, a);
			// The loop walks a copy of the list under key 2, so any change Die makes to the
			// original list does not disturb it.
			foreach (CogUnitController essential in new List<CogUnitController>(Combat.EssentialUnits[2]))
			{
				essential.Die();
			}
			Game.Until(() => Active("GameOverModal(Clone)/GameOverContent"), "the game-over modal", 20);
			Shows("Victorious!");
			// The win is also recorded on the server, with the player as the winner.
			Game.Until(() => Stored(gameId, g => g.Ended), "the game's end on the server");
			Assert.Equal(me.Id, Stored(gameId, g => g.WinnerId));

			Become(a);
			OpenCurrentGames(a.Name, 1);
			Game.Until(() => Listing(me.Name) != null, "the game's listing");
			Player.Click(Path(Listing(me.Name).transform) + "/CurrentContent/PlayButton");
			// The loser opens the ended game from the listing and is shown the defeat, allowing up
			// to 60 for the map to load.
			Game.Until(() => Active("GameOverModal(Clone)/GameOverContent"), "the game-over modal", 60);
			Shows("Defeated");
		}
	}
}
