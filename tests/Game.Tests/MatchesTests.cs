/*
 * Drives the game's menus from inside a test while a second account, Rival, talks to the same game
 * server directly over HTTP, so that a test can set up ranked games, challenges, forfeits and
 * finished games on the server and then check what the current games menu shows. Rival posts each
 * message as JSON in a form field, authenticated with the token the server gave at login.
 * MatchesTests reads or edits the server's state through Server, under a lock on that state. The
 * usual order is Game.Start, a new player, rival accounts, RankedGame for the games, and then
 * OpenCurrentGames before any listing is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using CogNetwork;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	/// <summary>The second player of a test, played through the server's HTTP protocol with its own token.</summary>
	public sealed class Rival
	{
		/// <summary>
		/// One client is shared by every Rival. Post calls Send synchronously, so a test's requests
		/// go out one after another in the order they are called.
		/// </summary>
		static readonly HttpClient Http = new HttpClient();
		public readonly string Name;
		public readonly long Id;
		/// <summary>
		/// This is the token from ams/authenticate. Send puts it in the Authorization header as it
		/// is, with no scheme in front of it.
		/// </summary>
		readonly string _token;

		/// <summary>
		/// Logs in as an existing account: the response's "token" and "userId" become this
		/// session's token and Id. Post asserts a success status, so a failed login fails the test
		/// right here.
		/// </summary>
		Rival(string name)
		{
			Name = name;
			// Every account uses Game.Password. The login sends no token, so Post adds no
			// Authorization header.
			JsonNode auth = Post(null, "ams/authenticate", new { name, password = Game.Password, clientVersion = "1.0.10" });
			_token = (string)auth["token"];
			Id = (long)auth["userId"];
		}

		/// <summary>A new account that chose the faction (1 Stonehold, 2 Briarwood, 3 Embercult).</summary>
		public static Rival New(long factionId = 1)
		{
			string name = Game.NewName("r");
			Post(null, "ams/create-user", new { name, password = Game.Password, email = name + "@example.com" });
			Rival r = new Rival(name);
			// Choosing the deck needs the session token, so it is sent only after the constructor
			// has logged in.
			r.Send("ds/choose-deck", new { factionId });
			return r;
		}

		/// <summary>Another session of an existing account (e.g. the player the game is logged in as).</summary>
		public static Rival Of(string name) { return new Rival(name); }

		/// <summary>
		/// Posts any path of the server's protocol with this session's token and returns the parsed
		/// response body.
		/// </summary>
		public JsonNode Send(string path, object message) { return Post(_token, path, message); }

		/// <summary>
		/// Each request POSTs a form to the server URL plus the path. The form has one field,
		/// "message", which holds the message object serialized to JSON. A non-success status fails
		/// the test with the path, the status code and the body; otherwise the body is parsed as
		/// JSON.
		/// </summary>
		static JsonNode Post(string token, string path, object message)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Game.Server.Url + path);
			request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "message", JsonSerializer.Serialize(message) } });
			// TryAddWithoutValidation puts the raw token into Authorization without the header
			// parser checking its format.
			if (token != null) request.Headers.TryAddWithoutValidation("Authorization", token);
			HttpResponseMessage response = Http.Send(request);
			// The body is read before the status check so that a failure message can include what
			// the server answered.
			string body = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, path + ": " + (int)response.StatusCode + " " + body);
			return JsonNode.Parse(body);
		}
	}

	/// <summary>The current games menu, bot games, opening a game, forfeit.</summary>
	public class MatchesTests
	{
		/// <summary>
		/// This is the path prefix of the cloned current games window; tabs and buttons inside it
		/// are clicked through it.
		/// </summary>
		public const string Menu = "CurrentGamesMenu(Clone)/";

		/// <summary>
		/// Runs read while holding the lock on the server's state object, so the read is serialized
		/// with any other code that locks the same object. Writes also go through here; they return
		/// a dummy value, as RankedGame does.
		/// </summary>
		public static T Server<T>(Func<GameServerStandIn.State, T> read)
		{
			lock (Game.Server.State) return read(Game.Server.State);
		}

		/// <summary>A ranked game of two players through the matchmaker (from an empty queue): the first to queue moves first.</summary>
		public static long RankedGame(Rival first, long firstHero, Rival second, long secondHero)
		{
			// Emptying the queue first makes the two entries below meet each other and not an
			// entry that is already waiting. The 0 is returned only because Server needs a result.
			Server(s => { s.Queue.Clear(); return 0; });
			first.Send("mms/enter-matchmaker", new { deckId = firstHero, gameTypeId = 1 });
			second.Send("mms/enter-matchmaker", new { deckId = secondHero, gameTypeId = 1 });
			// The match's game is taken to be the last one in the server's list. For example,
			// after two RankedGame calls the second call returns the later game's Id.
			return Server(s => s.Games.Last().Id);
		}

		/// <summary>Opens the menu once the player's pending notifications (matches found at set-up) are handled.</summary>
		internal static void OpenCurrentGames(string name, int listings = 0)
		{
			// Waits until the server marks all of the player's notifications delivered. It then
			// runs the game for half a second, so the client can act on them before the modals are
			// closed.
			Game.Until(() => Server(s => s.FindUser(name).Notifications.All(n => n.Delivered)), "the notifications");
			Game.Run(0.5f);
			// Closes any dialog still open before the current games window is opened.
			CogWindowController.Instance.CloseAllModals();
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.CurrentGames);
			// The menu counts as ready once at least listings draggable objects exist and the
			// screen shows a DragArea. OpenCurrentGames(name, 4) waits for four; with the default
			// 0 it waits only for the DragArea.
			Game.Until(() => UnityEngine.Object.FindObjectsOfType<CogDraggableObject>().Length >= listings && Player.Show().Contains("DragArea"), "the current games");
			Game.Run(0.5f);
		}

		/// <summary>
		/// Returns the listing whose game info names that opponent, or null if there is none.
		/// Listings without game info are skipped.
		/// </summary>
		public static GameObject Listing(string opponent)
		{
			foreach (CogCurrentGameListingController l in UnityEngine.Object.FindObjectsOfType<CogCurrentGameListingController>())
				if (l.GameInfo != null && l.GameInfo.opponent == opponent) return l.gameObject;
			return null;
		}

		/// <summary>Waits until the screen shows the text.</summary>
		internal static void Shows(string text, float seconds = 10f)
		{
			// Player.Show() is read as the screen's text, and seconds (10 by default) is passed to
			// Game.Until as its limit.
			Game.Until(() => Player.Show().Contains(text), "the screen to show \"" + text + "\"", seconds);
		}

		/// <summary>Whether an object at that path is shown.</summary>
		public static bool Active(string path)
		{
			// A path that finds nothing counts as not shown. So does an object that is disabled
			// itself or that sits under an inactive parent.
			GameObject g = Player.Find(path);
			return g != null && g.activeInHierarchy;
		}

		/// <summary>
		/// Player.Click takes a path from the root, so the child's path is built from the listing's
		/// full hierarchy path.
		/// </summary>
		static void Click(GameObject root, string path)
		{
			Player.Click(Path(root.transform) + "/" + path);
		}

		/// <summary>
		/// Builds the path by recursing up through the parents. A PlayButton under CurrentContent
		/// under a root object L gives L/CurrentContent/PlayButton.
		/// </summary>
		public static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

		[Fact]
		public void CurrentTabListsGamesChallengesAndTheQueue()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2), b = Rival.New(3);
			// The player takes part in both games. It queues first against a, so it moves first
			// there; b queues first in the second game, so in that game the player waits.
			RankedGame(me, 1, a, 2);
			RankedGame(b, 3, me, 1);
			// The player is then left in the queue and challenged by a. The tab therefore holds
			// two games, the queue entry and a challenge, which makes four listings.
			me.Send("mms/enter-matchmaker", new { deckId = 1, gameTypeId = 1 });
			a.Send("mms/submit-challenge", new { deckId = 2, isTimed = false, userIdFriend = me.Id });
			OpenCurrentGames(name, 4);
			// The game where it is the player's move offers Play. The game where the opponent
			// moves first shows a waiting label.
			Assert.True(Listing(a.Name).transform.Find("CurrentContent/PlayButton").gameObject.activeSelf);
			Assert.True(Listing(b.Name).transform.Find("CurrentContent/WaitingLabel").gameObject.activeSelf);
			Shows("Turn 1");
			Shows("Waiting in the ranked queue...");
			Shows("GameListing_PendingChallenge(Clone)");
			Assert.DoesNotContain("You have no current games.", Player.Show());
		}

		[Fact]
		public void AListWhoseGamesAreNullEmptiesTheCurrentTab()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2);
			RankedGame(me, 1, a, 2);
			OpenCurrentGames(name, 1);
			Assert.NotNull(Listing(a.Name));
			// the games list as its handler passes on a server answer that has no games in it
			CogNotificationController.Instance.SendNotification("cogGamesListRetrieved", new Dictionary<string, object> { { "success", true }, { "open", true }, { "games", null }, { "challenges", null } });
			Game.Until(() => Listing(a.Name) == null, "the game's listing to go");
			Shows("You have no current games.");
		}

		[Fact]
		public void CompletedTabShowsWinsAndLosses()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2), b = Rival.New(3);
			long won = RankedGame(me, 1, a, 2), lost = RankedGame(me, 1, b, 3);
			// Both games are ended from the player's own session, and the winner is named in each
			// request.
			me.Send("gs/end-game", new { gameId = won, winnerId = me.Id });
			me.Send("gs/end-game", new { gameId = lost, winnerId = b.Id });
			OpenCurrentGames(name);
			// Ended games leave the current tab, so the tab shows its empty text.
			Shows("You have no current games.");
			Player.Click(Menu + "Tabs/CompletedTab");
			Game.Until(() => Listing(a.Name) != null && Listing(b.Name) != null, "the completed games");
			Assert.True(Listing(a.Name).transform.Find("CompletedContent/VictoryContent").gameObject.activeSelf);
			Assert.False(Listing(a.Name).transform.Find("CompletedContent/DefeatContent").gameObject.activeSelf);
			Assert.True(Listing(b.Name).transform.Find("CompletedContent/DefeatContent").gameObject.activeSelf);
			Assert.False(Listing(b.Name).transform.Find("CompletedContent/VictoryContent").gameObject.activeSelf);
		}

		[Fact]
		public void TutorialAndCampaignTabsListTheLevels()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			OpenCurrentGames(name);
			Player.Click(Menu + "Tabs/TutorialsTab");
			Game.Until(() => Active("GameListing_Tutorial(Clone)/PlayButton"), "the tutorial listing");
			Shows("Basic Training");
			Player.Click(Menu + "Tabs/CampaignsTab");
			Game.Until(() => Active("GameListing_Campaign(Clone)/PlayButton"), "the campaign listing");
			Shows("The Ember Road");
			// Opening a campaign replaces its listing with the campaign's levels; Back later
			// brings the campaign listing back.
			Player.Click("GameListing_Campaign(Clone)/PlayButton");
			Game.Until(() => Active("GameListing_CampaignLevel(Clone)/PlayButton"), "the level listing");
			Shows("Sparks at the Border");
			Shows("Drive the Embercult back from the borderlands.");
			Player.Click(Menu + "BackButton/BackBtn");
			Game.Run(0.2f);
			Assert.NotNull(Player.Find("GameListing_Campaign(Clone)"));
			Assert.Null(Player.Find("GameListing_CampaignLevel(Clone)"));
		}

		/// <summary>From the campaign listing, the first level played with the hero offered.</summary>
		internal static void PlayTheFirstLevel()
		{
			Game.Until(() => Active("GameListing_Campaign(Clone)/PlayButton"), "the campaign listing");
			Player.Click("GameListing_Campaign(Clone)/PlayButton");
			Game.Until(() => Active("GameListing_CampaignLevel(Clone)/PlayButton"), "the level listing");
			Player.Click("GameListing_CampaignLevel(Clone)/PlayButton");
			Game.Until(() => Active("DeckSelection(Clone)/SelectYourHero/HeroSelection/ConfirmButton"), "the heroes");
			Game.Run(0.2f);
			Player.Click("DeckSelection(Clone)/SelectYourHero/HeroSelection/ConfirmButton");
		}

		/// <summary>A new player's ranked game against a second player, played from its listing.</summary>
		static long PlayRankedGame(out Rival a)
		{
			// The player queues first, so it has the first move and its listing offers Play. The
			// rival is handed out so that the test can act on the game.
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name);
			a = Rival.New(2);
			long gameId = RankedGame(me, 1, a, 2);
			OpenCurrentGames(name, 1);
			Click(Listing(a.Name), "CurrentContent/PlayButton");
			return gameId;
		}

		[Fact]
		public void PlayingACampaignLevelCreatesItsBotGameAndLoadsTheMap()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			OpenCurrentGames(name);
			Player.Click(Menu + "Tabs/CampaignsTab");
			PlayTheFirstLevel();
			Game.Until(() => Application.loadedLevelName == "Embercult", "the campaign map", 20);
			// The bot game is the one game on the server in which the player takes part. Single
			// fails the test if there is none or more than one.
			long gameId = Server(s => s.Games.Single(g => g.Of(s.FindUser(name).Id) != null).Id);
			Assert.Equal(gameId, CogGameManager.Instance.GameId);
			Assert.True(CogGameManager.Instance.BotGame);
			Assert.Equal(811, CogGameManager.Instance.Goal.contentId);
			Assert.Equal(3, CogGameManager.Instance.GetHero_P2());
		}

		[Fact]
		public void ANewGameAfterAPendingTurnStartsClean()
		{
			long gameId = PlayRankedGame(out Rival a);
			Game.Until(() => Active("RedrawDialog(Clone)/DialogBox/KeepButton"), "the first hand", 60);
			Player.Click("RedrawDialog(Clone)/DialogBox/KeepButton");
			Player.Click("NextPhaseButton");
			Game.Until(() => Active("GameOverModal(Clone)/SuccessContent/LootTray/Loot/OkButton"), "the turn's rewards", 30);
			// the opponent's turn arrives while the rewards are open: kept, not loaded, when the player leaves
			GameServerStandIn.Turn turn = Server(s => s.Games.Single(g => g.Id == gameId).Turns[0]);
			// The rival submits, as its own turn, the state and delta that the server recorded as
			// the game's first turn, with no products.
			a.Send("gs/submit-turn", new { gameId, gameState = turn.State, gameDelta = turn.Delta, productIds = new long[0] });
			Game.Until(() => CogGameManager.Instance.SerializedGameState != null, "the opponent's turn");
			Player.Click("OptionsButton");
			Player.Click("InGameOptionsDialog(Clone)/DialogBox/LeaveButton");
			Game.Until(() => Active("MainMenuContents(Clone)/Buttons/Campaign"), "the menu", 20);
			Player.Click("MainMenuContents(Clone)/Buttons/Campaign");
			PlayTheFirstLevel();
			Game.Until(() => Active("RedrawDialog(Clone)/DialogBox/KeepButton"), "the campaign's first hand", 60);
			// The campaign game starts at turn 1 against its own hero. None of the turn received
			// before leaving is carried into it.
			Assert.Equal(1, CogGamePhaseController.Instance.Turn);
			Assert.Equal(3, CogCombatController.Instance.playerTwo.hero.UnitData.id);
		}

		/// <summary>A player with a bot game on the first campaign level, its level listing open.</summary>
		static Rival CampaignLevelInPlay(out long gameId)
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name);
			// The bot game is created through the server directly, so the level listing shows it
			// in play and offers Restart.
			gameId = (long)me.Send("mms/create-bot-game", new { deckId = 1, campaignLevelContentId = 811 })["gameId"];
			OpenCurrentGames(name);
			Player.Click(Menu + "Tabs/CampaignsTab");
			Game.Until(() => Active("GameListing_Campaign(Clone)/PlayButton"), "the campaign listing");
			Player.Click("GameListing_Campaign(Clone)/PlayButton");
			Game.Until(() => Active("GameListing_CampaignLevel(Clone)/RestartButton"), "the level listing");
			return me;
		}

		[Fact]
		public void ACampaignLevelInPlayOffersResumeAndRestart()
		{
			Rival me = CampaignLevelInPlay(out long gameId);
			Shows("Resume");
			Player.Click("GameListing_CampaignLevel(Clone)/RestartButton");
			// Restart forfeits the game that is in play, and the server marks that game ended.
			Game.Until(() => Server(s => s.Games.Single(g => g.Id == gameId).Ended), "the forfeit");
			Game.Until(() => Player.Find("GameListing_CampaignLevel(Clone)/PlayButton/PlayLabel").GetComponent<CogTextMesh>().text == "Play", "the level to be playable again");
			// A second Restart, with no game in play any more, must not start another forfeit.
			Player.Click("GameListing_CampaignLevel(Clone)/RestartButton");
			Game.Run(0.5f);
			Assert.DoesNotContain("Forfeiting game...", Player.Show());
		}

		[Fact]
		public void RestartingAGameThatEndedMeanwhileShowsTheError()
		{
			Rival me = CampaignLevelInPlay(out long gameId);
			// The game is forfeited from the player's own session while the menu is open, so the
			// menu's forfeit is answered with status 409, shown in an OK dialog.
			me.Send("gs/forfeit-game", new { gameId });
			Player.Click("GameListing_CampaignLevel(Clone)/RestartButton");
			Game.Until(() => Active("OkDialog(Clone)"), "the error");
			Shows("Unable to forfeit (status 409)");
		}

		[Fact]
		public void PlayOnAGameListingLoadsTheGameIntoItsMap()
		{
			long gameId = PlayRankedGame(out Rival a);
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the Briarwood map", 20);
			Assert.Equal(gameId, CogGameManager.Instance.GameId);
			Assert.Equal(a.Name, CogGameManager.Instance.OpponentName);
			Assert.Equal(CogConstants.GameType.Ranked, CogGameManager.Instance.CurrentGameType);
			Assert.True(CogGameManager.Instance.NewGame);
			Assert.Equal(1, CogGameManager.Instance.GetHero_P1());
			Assert.Equal(2, CogGameManager.Instance.GetHero_P2());
		}

		[Fact]
		public void ForfeitFromAListingEndsTheGameForTheOpponent()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival me = Rival.Of(name), a = Rival.New(2), b = Rival.New(3);
			long gameId = RankedGame(me, 1, a, 2);
			long other = RankedGame(me, 1, b, 3);
			OpenCurrentGames(name, 2);
			Click(Listing(a.Name), "CurrentContent/ForfeitButton");
			Player.Click("ForfeitDialog(Clone)/DialogBox/ConfirmContent/OKButton");
			Game.Until(() => Active("ForfeitDialog(Clone)/DialogBox/ResponseContent"), "the forfeit answer");
			Shows("You forfeited the game.");
			// On the server, the game records the player as the one who forfeited and a as the
			// winner.
			Assert.True(Server(s => s.Games.Single(g => g.Id == gameId).ForfeitedBy == me.Id && s.Games.Single(g => g.Id == gameId).WinnerId == a.Id));
			Assert.Contains(Server(s => s.User(a.Id).Notifications.Select(n => n.Type).ToList()), t => t == "ForfeitNotification");
			Player.Click("ForfeitDialog(Clone)/DialogBox/ResponseContent/OKButton");
			// After OK, both a's listing and the dialog have to be gone.
			Game.Until(() => Listing(a.Name) == null && Player.Find("ForfeitDialog(Clone)") == null, "the listing to go");
			Assert.NotNull(Listing(b.Name));

			// the other game ended meanwhile: the dialog shows the server's answer
			b.Send("gs/forfeit-game", new { gameId = other });
			// b's listing is still on screen, so its Forfeit sends a forfeit for a game that has
			// already ended.
			Click(Listing(b.Name), "CurrentContent/ForfeitButton");
			Player.Click("ForfeitDialog(Clone)/DialogBox/ConfirmContent/OKButton");
			Game.Until(() => Active("ForfeitDialog(Clone)/DialogBox/ResponseContent"), "the forfeit answer");
			Shows("Unable to forfeit (status 409)");
		}
	}
}
