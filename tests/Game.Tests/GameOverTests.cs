using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.MatchesTests;

namespace Game.Tests
{
	/// <summary>A game the opponent forfeited, the game-over modal, the crate or pack choice; the opponent plays through the server.</summary>
	public class GameOverTests
	{
		/// <summary>
		/// Root of the instantiated game-over modal. Every modal path in these tests is built on
		/// this prefix, so renaming the prefab changes all of them.
		/// </summary>
		const string Modal = "GameOverModal(Clone)/";

		/// <summary>A ranked game (the player moves first) with that many turns submitted, then forfeited by the opponent.</summary>
		static long ForfeitedGame(Rival me, Rival a, int turns)
		{
			// The player queues first, so the player moves first, with hero 1 against hero 2.
			long gameId = RankedGame(me, 1, a, 2);
			// Turns alternate from the player: an even i means the player, an odd i means the
			// opponent. With turns = 4 the player sends turns 0 and 2 and the opponent sends 1 and
			// 3, so the opponent forfeits on the player's turn. Send asserts a success status, so
			// the empty state and delta must be accepted.
			for (int i = 0; i < turns; i++) (i % 2 == 0 ? me : a).Send("gs/submit-turn", new { gameId, gameState = "{}", gameDelta = "{}", productIds = new long[0] });
			// The opponent forfeits, so the logged-in player is the winner.
			a.Send("gs/forfeit-game", new { gameId });
			return gameId;
		}

		/// <summary>
		/// The path picks the listing by its prefab name only, so Play is used only where the
		/// player has a single game listed.
		/// </summary>
		static void Play()
		{
			Player.Click(Menu + "CurrentGamesContent/TopHalf/DragArea/GameListing(Clone)/CurrentContent/PlayButton");
		}

		static bool Acknowledged(long gameId, long userId)
		{
			// Single throws unless exactly one game has that id. The flag read belongs to that
			// user's side of the game.
			return Server(s => s.Games.Single(g => g.Id == gameId).Of(userId).Acknowledged);
		}

		[Fact]
		public void AGameForfeitedBeforeAnyTurnShowsTheWinAndItsRewards()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2);
			long gameId = ForfeitedGame(me, a, 0);
			OpenCurrentGames(name, 1);
			Play();
			// Forfeiting before any turn skips the offer to watch the last turn and goes straight
			// to the rewards.
			Game.Until(() => Active(Modal + "SuccessContent"), "the rewards");
			Shows("Victorious!");
			Shows("Your opponent forfeited.");
			Shows("+100");
			// The game is acknowledged once the rewards show, before OK is clicked.
			Assert.True(Acknowledged(gameId, me.Id));
			Assert.Equal(100, Server(s => s.FindUser(name).Experience[1]));
			// The listing leaves the menu while the modal is still open.
			Game.Until(() => Listing(a.Name) == null, "the listing to go");
			Player.Click(Modal + "SuccessContent/LootTray/Loot/OkButton");
			Game.Until(() => !Active(Modal + "SuccessContent"), "the modal to close");
		}

		[Fact]
		public void AfterEnoughTurnsTheWinnerPicksTheCrateWhenThePackIsTooDear()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2);
			long gameId = ForfeitedGame(me, a, 4);
			OpenCurrentGames(name, 1);
			Play();
			// After four submitted turns the forfeit first offers a replay of the last turn, and
			// No declines it.
			Game.Until(() => Active("ShowForfeitGame(Clone)/Blocker/NoButton"), "the offer to watch the last turn");
			Player.Click("ShowForfeitGame(Clone)/Blocker/NoButton");
			Game.Until(() => Active(Modal + "GameOverContent/RewardChoices/CrateButton"), "the reward choice");
			Shows("Reward Crate");
			// Half price is shown alongside GetCrystalsButton, the form of the offer for a player
			// who cannot pay for the pack.
			Shows("Half price!");
			Assert.True(Active(Modal + "GameOverContent/RewardChoices/GetCrystalsButton"));
			// Clicking the pack the player cannot afford must not end the choice. After half a
			// second the game is still unacknowledged.
			Player.Click(Modal + "GameOverContent/RewardChoices/DeluxeSet");
			Game.Run(0.5f);
			Assert.False(Acknowledged(gameId, me.Id));
			// The card count is taken before the crate, so the assertion below measures only what
			// the crate added.
			int cards = Server(s => s.FindUser(name).Cards.Count);
			Player.Click(Modal + "GameOverContent/RewardChoices/CrateButton");
			Game.Until(() => Active(Modal + "SuccessContent"), "the rewards");
			Assert.True(Acknowledged(gameId, me.Id));
			// The crate adds 3 cards and leaves a balance of 50 in currency 2.
			Assert.Equal(cards + 3, Server(s => s.FindUser(name).Cards.Count));
			Assert.Equal(50, Server(s => s.FindUser(name).Balance(2)));
		}

		[Fact]
		public void TheDiscountedPackIsBoughtWhenAffordable()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2);
			// Grants 20 of currency 1 before the game. After the pack the balance below is 5.
			Game.Server.Grant(name, 1, 20);
			long gameId = ForfeitedGame(me, a, 4);
			OpenCurrentGames(name, 1);
			Play();
			Game.Until(() => Active("ShowForfeitGame(Clone)/Blocker/NoButton"), "the offer to watch the last turn");
			Player.Click("ShowForfeitGame(Clone)/Blocker/NoButton");
			// Waits for the affordable form of the offer: the pack is shown and the crystals
			// button is hidden.
			Game.Until(() => Active(Modal + "GameOverContent/RewardChoices/DeluxeSet") && !Active(Modal + "GameOverContent/RewardChoices/GetCrystalsButton"), "the pack offer");
			int cards = Server(s => s.FindUser(name).Cards.Count);
			Player.Click(Modal + "GameOverContent/RewardChoices/DeluxeSet");
			Game.Until(() => Active(Modal + "SuccessContent"), "the rewards");
			Assert.Equal(5, Server(s => s.FindUser(name).Balance(1)));
			// The pack adds 6 cards, against the crate's 3 in the test above.
			Assert.Equal(cards + 6, Server(s => s.FindUser(name).Cards.Count));
		}

		[Fact]
		public void AFailedAcknowledgeOffersRetry()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2);
			// The game is made but not forfeited, so the acknowledgement the modal sends fails on
			// the server.
			long gameId = RankedGame(me, 1, a, 2);
			OpenCurrentGames(name, 1);
			// Opens the modal directly through the window controller, not through a listing's Play
			// button.
			GameObject modal = CogWindowController.Instance.OpenWindow("Menus/EndGame/GameOverModal", true, true);
			modal.GetComponent<CogGameOverModalController>().GameOverViaForfeit(gameId, a.Id, a.Name, 0);
			Game.Until(() => Active(Modal + "FailureContent"), "the failure");
			Shows("The game could not be finished.");
			// On failure the exit button reads Cancel rather than offering to leave the finished
			// game.
			Assert.Equal("Cancel", Player.Find(Modal + "FailureContent/ExitButton/Label").GetComponent<CogTextMesh>().text);
			// The real forfeit is sent only now, so the retry that follows succeeds.
			a.Send("gs/forfeit-game", new { gameId });
			Player.Click(Modal + "FailureContent/RetryButton");
			Game.Until(() => Active(Modal + "SuccessContent"), "the rewards");
			Assert.True(Acknowledged(gameId, me.Id));
		}

		/// <summary>
		/// Root of the waiting modal's contents inside the combat interface.
		/// </summary>
		const string Waiting = "CombatGui/WaitingModal/Background/WaitingContent/";

		/// <summary>The player's game against that rival, opened from the current games (two listed), then its waiting modal.</summary>
		static void WaitInTheGameAgainst(string name, Rival rival)
		{
			// Waits for two listings, because both of the player's games must be shown before one
			// is picked by opponent name.
			OpenCurrentGames(name, 2);
			Player.Click(Path(Listing(rival.Name).transform) + "/CurrentContent/PlayButton");
			// Allows up to 20 seconds for the level to load and the combat interface to exist.
			Game.Until(() => Application.loadedLevelName == "Briarwood" && CogCombatGuiController.Instance != null, "the first game's map", 20);
			// One second of play lets the map settle before the modal is opened from code.
			Game.Run(1);
			CogCombatGuiController.Instance.ShowWaitingModal();
			Game.Until(() => Active(Waiting + "NextGameButton/NextGameBtn"), "the waiting modal");
		}

		[Fact]
		public void WaitingForTheOpponentOffersTheNextGameAndTheMenu()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2), b = Rival.New(2);
			// The player moves first in both games, so both are the player's turn and the second
			// is offered as the next game.
			long first = RankedGame(me, 1, a, 2), second = RankedGame(me, 1, b, 2);
			WaitInTheGameAgainst(name, a);
			// The game has just been made, so its last turn is 0 minutes old.
			Shows("Last turn 0 minutes ago");
			Game.Run(1);
			Player.Click(Waiting + "NextGameButton/NextGameBtn");
			Game.Until(() => CogGameManager.Instance.GameId == second, "the next game", 20);
			Assert.Equal(b.Name, CogGameManager.Instance.OpponentName);
			Game.Until(() => CogCombatGuiController.Instance != null, "the next game's map", 20);
			Game.Run(1);
			CogCombatGuiController.Instance.ShowWaitingModal();
			Game.Until(() => Active(Waiting + "MainMenuButton/MainMenuBtn"), "the waiting modal");
			Player.Click(Waiting + "MainMenuButton/MainMenuBtn");
			// Main Menu loads the Menu level and reopens the current games menu.
			Game.Until(() => Application.loadedLevelName == "Menu" && Active("CurrentGamesMenu(Clone)"), "the current games menu", 20);
		}

		[Fact]
		public void AGameTurningToThePlayerWhileTheyWaitIsOfferedAsTheNextGame()
		{
			const string Next = Waiting + "NextGameButton/NextGameBtn";
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2), b = Rival.New(2);
			// In the second game b moves first, so at the start it is not the player's turn.
			long first = RankedGame(me, 1, a, 2), second = RankedGame(b, 2, me, 1);
			WaitInTheGameAgainst(name, a);
			Game.Run(1);
			Player.Click(Next);
			Game.Run(1);
			// With no other game on the player's turn, Next Game keeps the first game loaded.
			Assert.Equal(first, CogGameManager.Instance.GameId);
			b.Send("gs/submit-turn", new { gameId = second, gameState = "{}", gameDelta = "{}", productIds = new long[0] });
			// Waits for the turn's notification to reach the client, so the second game is then
			// known to be the player's turn.
			Game.Until(() => Server(s => s.FindUser(name).Notifications.All(n => n.Delivered)), "the turn's notification");
			Game.Run(1);
			Player.Click(Next);
			// Next Game now switches to the second game.
			Game.Until(() => CogGameManager.Instance.GameId == second, "the next game", 20);
		}
	}
}
