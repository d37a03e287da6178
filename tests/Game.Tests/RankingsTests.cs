using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class RankingsTests
	{
		// the names of the server's ranking order
		static List<string> Ranked()
		{
			lock (Game.Server.State) return Game.Server.State.Accounts.OrderBy(Game.Server.State.Rank).Select(a => a.Name).ToList();
		}

		static List<string> Shown()
		{
			return Player.Find("RankingsContent/List").transform.Cast<Transform>().Select(r => r.FindChild("PlayerName").GetComponent<CogTextMesh>().text).ToList();
		}

		// rows are all named RankRow(Clone): the test names the player's row to click it
		internal static string Row(string list, string player)
		{
			Transform row = Player.Find(list).transform.Cast<Transform>().First(r => r.FindChild("PlayerName").GetComponent<CogTextMesh>().text.StartsWith(player));
			row.name = "Row_" + player;
			return list + "/Row_" + player;
		}

		[Fact]
		public void TheRankingsArePagedInRankOrderAndShowAPlayersStats()
		{
			Game.Start();
			string me = FriendsTests.LogIn();
			Rival b = Rival.New(1), c = Rival.New(2);
			while (Ranked().Count <= 10) Rival.New();
			// b beats c in a friendly game: c forfeits
			long queue = (long)b.Send("mms/submit-challenge", new { deckId = 1, isTimed = false, userIdFriend = c.Id })["gameQueueId"];
			long game = (long)c.Send("mms/acknowledge-challenge", new { gameQueueId = queue, deckId = 2 })["gameId"];
			c.Send("gs/forfeit-game", new { gameId = game });

			CogWindowController.Instance.SetSubPageToLoad(1);
			CogWindowController.Instance.OpenWindow(CogWindowController.Menus.Profile);
			List<string> ranked = Ranked();
			Game.Until(() => Player.Find("RankingsContent/List") != null && Shown().SequenceEqual(ranked.Take(10)), "the first page in rank order");
			Assert.NotNull(Player.Find("RankingsContent/RankInstructions"));
			int page = 0;
			void Next()
			{
				Player.Click("RankingsContent/Pagination/NextPageButton");
				page++;
				Game.Until(() => Player.Find("RankingsContent/List") != null && Shown().SequenceEqual(ranked.Skip(page * 10).Take(10)), "page " + page);
			}
			while (!Shown().Contains(me)) Next();
			// only the player's own row is highlighted; b comes next (same rating, made later)
			Assert.Single(Player.Find("RankingsContent/List").transform.Cast<Transform>(), r => r.FindChild("PlayerHighlight").gameObject.activeSelf);
			Assert.NotNull(Player.Find(Row("RankingsContent/List", me) + "/PlayerHighlight"));
			Assert.Equal(b.Name, ranked[ranked.IndexOf(me) + 1]);
			if (!Shown().Contains(b.Name)) Next();

			Player.Click(Row("RankingsContent/List", b.Name) + "/Button");
			FriendsTests.Expect("SelectedRank/Avatar/LabelPlayerName", b.Name);
			Assert.Null(Player.Find("RankingsContent/RankInstructions"));
			Player.Click("SelectedRank/SelectedRankContent/ViewRankButton");
			FriendsTests.Expect("RankingStats/LabelFriendsGamesPlayedCount", "1");
			FriendsTests.Expect("RankingStats/LabelFriendWinsCount", "1");
			Assert.Null(Player.Find("RankingsContent/List"));
			Player.Click("RankingStats/BackButton");
			Assert.NotNull(Player.Find("RankingsContent/List"));
		}
	}
}
