using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class ProfileTests
	{
		[Fact]
		public void TheProfileShowsStatsFavouriteHeroRecentMatchesAndTalents()
		{
			Game.Start();
			string me = Game.NewPlayer(2);
			Game.Until(() => CogLobbyChatNetworkController.Instance.MyUser != null, "the end of the login");
			// a friendly game against another player, who forfeits; this player (Briarwood) acknowledges the win
			Rival b = Rival.New(1), self = Rival.Of(me);
			// b challenges this player by id; acknowledging the challenge turns the queue entry
			// into a game and returns its id.
			long queue = (long)b.Send("mms/submit-challenge", new { deckId = 1, isTimed = false, userIdFriend = self.Id })["gameQueueId"];
			long game = (long)self.Send("mms/acknowledge-challenge", new { gameQueueId = queue, deckId = 2 })["gameId"];
			b.Send("gs/forfeit-game", new { gameId = game });
			// Acknowledging the forfeited game is what counts the win toward the stats checked
			// below.
			self.Send("gs/acknowledge-game", new { gameId = game, productIds = new long[0] });

			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Profile);
			FriendsTests.Expect("PlayerContent/Avatar/Scaler/LabelPlayerName", me.ToUpper());
			FriendsTests.Expect("MessageWindow/Stats/LabelFriendsGamesPlayedCount", "1");
			FriendsTests.Expect("MessageWindow/Stats/LabelFriendWinsCount", "1");
			FriendsTests.Expect("MessageWindow/Account/LabelExperienceCount", "100");
			// The expected rank is computed from the server's state under its lock, not
			// hard-coded.
			lock (Game.Server.State) FriendsTests.Expect("MessageWindow/Stats/LabelRankCount", Game.Server.State.Rank(Game.Server.State.FindUser(me)).ToString());

			Player.Click("Options/Favorites");
			Assert.Null(Player.Find("MessageWindow/Stats"));
			long hero;
			lock (Game.Server.State) hero = Game.Server.State.FindUser(me).HeroId.Value;
			// The ?. operator keeps the wait polling while the hero card has no card controller
			// yet.
			Game.Until(() => Player.Find("Favorites/HeroCard").GetComponentInChildren<CogCardGUIController>()?.CardInstance.ItemDBId == hero, "the favourite hero's card");

			Player.Click("Options/RecentMatches");
			FriendsTests.Expect("DragArea/GameListing(Clone)/OpponentLabel", b.Name);
			Assert.Null(Player.Find("Results/ResultsLabel"));

			Player.Click("Tabs/Talents");
			Assert.Null(Player.Find("PlayerProfile(Clone)/PlayerContent"));
			FriendsTests.Expect("Levels/BriarwoodLevel/FactionLevel/LevelCount", "1");
			FriendsTests.Expect("TalentsContent/Experience/LabelExperienceCount", "100");
		}

		[Fact]
		public void ANewPlayerHasNoRecentMatchesAndAProfileTheServerRefusesShowsTheError()
		{
			Game.Start();
			string me = FriendsTests.LogIn();
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Profile);
			FriendsTests.Expect("PlayerContent/Avatar/Scaler/LabelPlayerName", me.ToUpper());
			Player.Click("Options/RecentMatches");
			FriendsTests.Expect("Results/ResultsLabel", "No recent matches.");
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.MainMenu);

			// With the account's tokens cleared, the next profile request is unauthorised and
			// answered with status 401.
			lock (Game.Server.State) Game.Server.State.FindUser(me).Tokens.Clear();
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Profile);
			FriendsTests.Expect("PlayerProfile(Clone)/LoadingLabel", "Could not load profile: Unable to get the profile (status 401).");
			Player.Click("Tabs/Rankings");
			// The profile that failed to load has no rankings content to switch to.
			Assert.Null(Player.Find("RankingsContent"));
		}
	}
}
