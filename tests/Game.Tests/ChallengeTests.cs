using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.MatchesTests;

namespace Game.Tests
{
	/// <summary>Friend challenges, plain and timed; the friend plays through the server.</summary>
	public class ChallengeTests
	{
		/// <summary>
		/// Path of the hero selection's confirm button, used by the menu route, the accept route
		/// and the Friends screen route alike.
		/// </summary>
		const string Confirm = "DeckSelection(Clone)/SelectYourHero/HeroSelection/ConfirmButton";
		/// <summary>
		/// Cloned listing of a pending challenge; its CurrentContent holds Accept and Decline
		/// buttons, and for the challenger's own challenge only Decline is active (see the first
		/// test).
		/// </summary>
		const string Pending = "GameListing_PendingChallenge(Clone)";

		/// <summary>
		/// Makes a new Rival of the given faction and the named player friends: the new Rival first
		/// sends add-friend naming the player, then the player's side sends a friend-action naming
		/// the new Rival's id. The request is sent before the answer that refers to it.
		/// </summary>
		static Rival Friend(string name, long factionId = 2)
		{
			Rival me = Rival.Of(name), friend = Rival.New(factionId);
			friend.Send("ams/add-friend", new { friendKey = name });
			me.Send("ams/friend-action", new { action = 1, friendUserId = friend.Id });
			return friend;
		}

		/// <summary>
		/// Opens the friendly modal from Current Games, challenges the first friend row, picks the
		/// type button passed in (RegularButton or TimedButton) and confirms the hero. Game.Until
		/// only waits for the confirm button to be active; 0.2 s more of game time runs before it
		/// is clicked.
		/// </summary>
		static void ChallengeThroughTheMenu(string type)
		{
			Player.Click(Menu + "CurrentGamesContent/BottomHalf/FriendlyButton");
			Game.Until(() => Active("FriendChallengeModal(Clone)/ListContent/List/FriendRow(Clone)/ChallengeFriend/ChallengeButton"), "the friends");
			Player.Click("FriendChallengeModal(Clone)/ListContent/List/FriendRow(Clone)/ChallengeFriend/ChallengeButton");
			Player.Click("ChallengeTypeDialog(Clone)/DialogBox/" + type);
			Game.Until(() => Active(Confirm), "the heroes");
			Game.Run(0.2f);
			Player.Click(Confirm);
		}

		static GameServerStandIn.Challenge Challenge(long from)
		{
			// The first challenge on the server sent by that user id, or null when there is none,
			// which lets tests poll for a challenge to appear or go.
			return Server(s => s.Challenges.FirstOrDefault(c => c.FromUserId == from));
		}

		static bool Notified(Rival r, string type)
		{
			// True as soon as any notification of that type is on the Rival's user on the server;
			// it is read once, so callers that need to wait wrap it in Game.Until.
			return Server(s => s.User(r.Id).Notifications.Any(n => n.Type == type));
		}

		[Fact]
		public void ChallengeAFriendThenWithdrawIt()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival friend = Friend(name);
			OpenCurrentGames(name);
			ChallengeThroughTheMenu("RegularButton");
			// The menu send is not awaited, so the server is polled for the player's challenge
			// before its TypeId is read.
			Game.Until(() => Challenge(Rival.Of(name).Id) != null, "the challenge");
			Assert.Equal(2, Challenge(Rival.Of(name).Id).TypeId);
			Assert.True(Notified(friend, "ChallengeReceivedNotification"));
			Game.Until(() => Active("FriendChallengeModal(Clone)/CloseButton"), "the friends list again");
			Player.Click("FriendChallengeModal(Clone)/CloseButton");
			// Back on Current Games, the player's own challenge shows only Decline; clicking it
			// withdraws the challenge, and the server's list then has none from the player.
			Game.Until(() => Active(Pending + "/CurrentContent/DeclineButton"), "the pending challenge");
			Assert.False(Active(Pending + "/CurrentContent/AcceptButton"));
			Shows(friend.Name);
			Player.Click(Pending + "/CurrentContent/DeclineButton");
			Game.Until(() => !Active(Pending), "the challenge to go");
			Assert.Null(Challenge(Rival.Of(name).Id));

			// a second challenge against the same player while one is open is refused
			Rival.Of(name).Send("mms/submit-challenge", new { deckId = 1, isTimed = false, userIdFriend = friend.Id });
			ChallengeThroughTheMenu("RegularButton");
			Shows("You have exceeded the number of open challenges allowed against this player.");
		}

		[Fact]
		public void AcceptingAChallengeWithADeckOpensTheGame()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival friend = Friend(name);
			OpenCurrentGames(name);
			// Here the friend challenges the player, so the listing offers Accept. Accepting leads
			// to hero confirmation and then to loading Briarwood, for which up to 20 s are
			// allowed.
			friend.Send("mms/submit-challenge", new { deckId = 2, isTimed = false, userIdFriend = Rival.Of(name).Id });
			Game.Until(() => Active(Pending + "/CurrentContent/AcceptButton"), "the challenge");
			Shows(friend.Name);
			Player.Click(Pending + "/CurrentContent/AcceptButton");
			Game.Until(() => Active(Confirm), "the heroes");
			Game.Run(0.2f);
			Player.Click(Confirm);
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the game's map", 20);
			Assert.Equal(CogConstants.GameType.Friendly, CogGameManager.Instance.CurrentGameType);
			Assert.Equal(friend.Name, CogGameManager.Instance.OpponentName);
			Assert.True(Notified(friend, "ChallengeAcceptedNotification"));
			// Once the challenge is accepted, it is no longer among the server's challenges from
			// the friend.
			Assert.Null(Challenge(friend.Id));
		}

		[Fact]
		public void DecliningAChallengeTellsTheChallenger()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival friend = Friend(name);
			OpenCurrentGames(name);
			friend.Send("mms/submit-challenge", new { deckId = 2, isTimed = false, userIdFriend = Rival.Of(name).Id });
			Game.Until(() => Active(Pending + "/CurrentContent/DeclineButton"), "the challenge");
			Player.Click(Pending + "/CurrentContent/DeclineButton");
			Game.Until(() => Notified(friend, "ChallengeRejectedNotification"), "the challenger to hear");
			Assert.Null(Challenge(friend.Id));
			// No server game was created for the friend: this counts games for which
			// g.Of(friend.Id) is non-null and expects none.
			Assert.Equal(0, Server(s => s.Games.Count(g => g.Of(friend.Id) != null)));
		}

		[Fact]
		public void TheChallengerSeesTheGameOnceAccepted()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Rival friend = Friend(name);
			// The player challenges straight through the server and keeps the gameQueueId from the
			// response; the friend later acknowledges that id with deck 2 to accept.
			long queueId = (long)Rival.Of(name).Send("mms/submit-challenge", new { deckId = 1, isTimed = false, userIdFriend = friend.Id })["gameQueueId"];
			OpenCurrentGames(name, 1);
			Assert.True(Active(Pending));
			friend.Send("mms/acknowledge-challenge", new { gameQueueId = queueId, deckId = 2 });
			// The pending listing must give way to a game listing named after the friend, and that
			// listing shows its WaitingLabel.
			Game.Until(() => !Active(Pending) && Listing(friend.Name) != null, "the game listing");
			Assert.True(Listing(friend.Name).transform.Find("CurrentContent/WaitingLabel").gameObject.activeSelf);
		}

		[Fact]
		public void TimedChallengeWaitsForTheFriendThenLoadsTheGame()
		{
			Game.Start();
			string name = Game.NewPlayer(2);
			Rival friend = Friend(name, 1);
			OpenCurrentGames(name);
			ChallengeThroughTheMenu("TimedButton");
			// A timed challenge leaves the player on a waiting panel in Current Games, and the
			// friends modal is gone.
			Game.Until(() => Active(Menu + "CurrentGamesContent/WaitingContent"), "the timed wait");
			Shows("Waiting for your friend to accept...");
			Assert.False(Active("FriendChallengeModal(Clone)"));
			GameServerStandIn.Challenge challenge = Challenge(Rival.Of(name).Id);
			Assert.Equal(102, challenge.TypeId);
			// The friend acknowledges with the challenge's Id as the gameQueueId and a deck, and
			// the challenger is moved into the game without any further click.
			friend.Send("mms/acknowledge-challenge", new { gameQueueId = challenge.Id, deckId = 1 });
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the game's map", 20);
			Assert.Equal(CogConstants.GameType.FriendlyQuick, CogGameManager.Instance.CurrentGameType);
			Assert.False(CogGameManager.Instance.CurrentPlayer);
		}

		[Fact]
		public void CancellingTheTimedChallengeWithdrawsIt()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			Friend(name);
			OpenCurrentGames(name);
			ChallengeThroughTheMenu("TimedButton");
			// The panel's LeaveQueueButton carries the Cancel label; pressing it ends the wait and
			// removes the challenge from the server.
			Game.Until(() => Active(Menu + "CurrentGamesContent/WaitingContent/LeaveQueueButton"), "the timed wait");
			Shows("Cancel");
			Player.Click(Menu + "CurrentGamesContent/WaitingContent/LeaveQueueButton");
			Game.Until(() => !Active(Menu + "CurrentGamesContent/WaitingContent"), "the wait to end");
			Assert.Null(Challenge(Rival.Of(name).Id));
		}

		// a timed challenge sent from the Friends screen to the friend selected there
		static void TimedChallengeFromTheFriendsScreen()
		{
			// Expects a friend to be selected already on the Friends screen; it returns once
			// ChallengeWaitingModal is active, before any server check.
			Player.Click("SelectedFriend/AcceptedFriendContent/ChallengeFriendButton");
			Player.Click("ChallengeTypeDialog(Clone)/DialogBox/TimedButton");
			Game.Until(() => Active(Confirm), "the heroes");
			Game.Run(0.2f);
			Player.Click(Confirm);
			Game.Until(() => Active("ChallengeWaitingModal(Clone)"), "the challenge waiting modal");
		}

		[Fact]
		public void TheChallengeWaitingModalHearsTheAnswer()
		{
			Game.Start();
			string name = Game.NewPlayer(2);
			Rival friend = Friend(name, 1);
			// Reaches the Friends tab through Profile, with half a second of game time between the
			// two clicks.
			Player.Click("MainMenuContents(Clone)/Buttons/Profile");
			Game.Run(0.5f);
			Player.Click("Tabs/Friends");
			Game.Until(() => Active("List/FriendRow(Clone)/Button"), "the friend");
			Player.Click("List/FriendRow(Clone)/Button");
			TimedChallengeFromTheFriendsScreen();
			Shows("Waiting for your friend to accept...");
			// An acknowledgement whose deckId is null declines the timed challenge, and the
			// waiting modal reports the refusal.
			friend.Send("mms/acknowledge-challenge", new { gameQueueId = Challenge(Rival.Of(name).Id).Id, deckId = (long?)null });
			Shows("Your challenge was declined.");
			Player.Click("ChallengeWaitingModal(Clone)/DialogBox/ExitButton");
			Game.Until(() => !Active("ChallengeWaitingModal(Clone)"), "the modal to close");

			// A second timed challenge is accepted with deck 1; the loaded game's id must be that
			// of the single server game involving the friend.
			TimedChallengeFromTheFriendsScreen();
			friend.Send("mms/acknowledge-challenge", new { gameQueueId = Challenge(Rival.Of(name).Id).Id, deckId = 1 });
			Game.Until(() => Application.loadedLevelName == "Briarwood", "the game's map", 20);
			Assert.Equal(Server(s => s.Games.Single(g => g.Of(friend.Id) != null).Id), CogGameManager.Instance.GameId);
		}
	}
}
