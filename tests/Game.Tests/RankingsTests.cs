/*
 * Checks the rankings menu against the server's own paged answers. Shown reads the rows on screen
 * as "rank name wins losses", and Answer builds the same strings from a gs/get-rankings request.
 * ShowsPage polls until the two are equal. The test raises two accounts to the top ratings so the
 * player's highlighted row and the top highlight fall at known places. It then pages forward and
 * back and opens one player's stats.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class RankingsTests
	{
		static IEnumerable<Transform> Rows()
		{
			// Each direct child of the list is one row.
			return Player.Find("RankingsContent/List").transform.Cast<Transform>();
		}

		// the rows shown: "rank name wins losses"
		static List<string> Shown()
		{
			return Rows().Select(r => string.Join(" ", new[] { "Rank", "PlayerName", "Wins", "Losses" }.Select(l => r.FindChild(l).GetComponent<CogTextMesh>().text))).ToList();
		}

		// the server's answer to the game's request for a page of ten, as rows
		static List<string> Answer(Rival asking, int page)
		{
			// Losses are derived as games played minus games won, e.g. 5 played and 3 won gives a
			// row ending "3 2".
			return asking.Send("gs/get-rankings", new { page, resultsPerPage = 10 })["rankings"].AsArray()
				.Select(r => r["rank"] + " " + r["username"] + " " + r["rankedGamesWon"] + " " + ((int)r["rankedGamesPlayed"] - (int)r["rankedGamesWon"])).ToList();
		}

		// the rows of the page with that highlight on
		static List<int> Lit(string highlight)
		{
			// Returns the indexes of the rows whose named child is active; the -1 placeholders are
			// filtered out.
			return Rows().Select((r, i) => r.FindChild(highlight).gameObject.activeSelf ? i : -1).Where(i => i >= 0).ToList();
		}

		static void ShowsPage(List<string> page)
		{
			// Polls until the list exists and its rows equal the expected strings in order.
			Game.Until(() => Player.Find("RankingsContent/List") != null && Shown().SequenceEqual(page), "the page " + string.Join(", ", page));
		}

		[Fact]
		public void TheRankingsShowTheServersPagesThePlayersOwnRowAndAPlayersStats()
		{
			Game.Start();
			string me = FriendsTests.LogIn();
			Rival b = Rival.New(1), c = Rival.New(2);
			while (Answer(b, 1).Count == 0) Rival.New();
			// the best ratings: b first, then the player
			lock (Game.Server.State)
			{
				// b gets the highest rating plus 2 and the player plus 1, so b ranks first and the
				// player second: rows 0 and 1 of page 0.
				int top = Game.Server.State.Accounts.Max(a => a.Rating);
				Game.Server.State.FindUser(b.Name).Rating = top + 2;
				Game.Server.State.FindUser(me).Rating = top + 1;
			}
			// b beats c in a friendly game: c forfeits
			long queue = (long)b.Send("mms/submit-challenge", new { deckId = 1, isTimed = false, userIdFriend = c.Id })["gameQueueId"];
			long game = (long)c.Send("mms/acknowledge-challenge", new { gameQueueId = queue, deckId = 2 })["gameId"];
			// c's forfeit gives b the one game and one win that the stats view shows below.
			c.Send("gs/forfeit-game", new { gameId = game });

			Player.Click("MainMenuContents(Clone)/Buttons/Rankings");
			// Page 0 is the first page the menu shows.
			List<string> first = Answer(b, 0);
			ShowsPage(first);
			// the player's own row, and the top rank that is another player's
			Assert.Equal(new[] { 1 }, Lit("PlayerHighlight"));
			Assert.Equal(new[] { 0 }, Lit("TopHighlight"));
			Player.Click("RankingsContent/Pagination/NextPageButton");
			ShowsPage(Answer(b, 1));
			// The second page holds no row of the player.
			Assert.Empty(Lit("PlayerHighlight"));
			Player.Click("RankingsContent/Pagination/PrevPageButton");
			ShowsPage(first);

			// The first row belongs to b, whose name the selected rank panel then shows.
			Player.Click(Rows().First().FindChild("Button").gameObject);
			FriendsTests.Expect("SelectedRank/Avatar/LabelPlayerName", b.Name);
			Assert.Null(Player.Find("RankingsContent/RankInstructions"));
			Player.Click("SelectedRank/SelectedRankContent/ViewRankButton");
			FriendsTests.Expect("RankingStats/LabelFriendsGamesPlayedCount", "1");
			FriendsTests.Expect("RankingStats/LabelFriendWinsCount", "1");
			// The stats view replaces the list, and its back button restores it.
			Assert.Null(Player.Find("RankingsContent/List"));
			Player.Click("RankingStats/BackButton");
			Assert.NotNull(Player.Find("RankingsContent/List"));
		}
	}
}
