// Tests of the bot's turn: a campaign level played from the current games menu, the bot playing player two.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class BotTests : IDisposable
	{
		const string Reward = "GameOverModal(Clone)/SuccessContent/LootTray/Loot/OkButton";
		static CogGamePhaseController Phase { get { return CogGamePhaseController.Instance; } }
		static CogCombatController Combat { get { return CogCombatController.Instance; } }
		/// <summary>
		/// The bot plays as the combat's player two.
		/// </summary>
		static CogCombatPlayerController Bot { get { return Combat.playerTwo; } }

		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so bundles stay
		/// off and the player runs at speed 5 only during these tests.
		/// </summary>
		public BotTests() { CogAssetController.UseAssetBundles = false; Player.Speed = 5; }
		public void Dispose() { CogAssetController.UseAssetBundles = true; Player.Speed = 1; }

		/// <summary>The campaign's first level, started from the campaigns tab: the player's assault of the first turn.</summary>
		static string PlayCampaignLevel()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			MatchesTests.OpenCurrentGames(name);
			Player.Click(MatchesTests.Menu + "Tabs/CampaignsTab");
			MatchesTests.PlayTheFirstLevel();
			Game.Until(() => Phase != null && Phase.activePlayer == Combat.playerOne && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "the player's assault", 60);
			Game.Run(0.5f);
			// A redraw offer may appear at the start; keeping the hand lets the test go on.
			if (Player.Find("RedrawDialog(Clone)") != null)
			{
				Player.Click("RedrawDialog(Clone)/DialogBox/KeepButton");
			}
			return name;
		}

		/// <summary>Ends the player's turn (closing the turn's rewards) and lets the bot play until the player's next assault.</summary>
		static void BotTurn()
		{
			Player.Click("NextPhaseButton");
			// Ending the turn leads either to the rewards modal or straight to the bot's assault,
			// whichever comes first.
			Game.Until(() => MatchesTests.Active(Reward) || Phase.activePlayer == Bot && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "the turn's submission", 30);
			if (MatchesTests.Active(Reward))
			{
				Game.Run(0.5f);
				Player.Click(Reward);
			}
			// The bot's whole turn may take up to 120 seconds of game time.
			Game.Until(() => Phase.activePlayer == Combat.playerOne && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "the bot's turn", 120);
		}

		static CogUnitController UnitAt(int x, int y)
		{
			// List.Find returns the first unit that covers the tile, or null if none does.
			return Combat.GetAllUnits().Find(u => u.GetOccupiedTiles().Contains(new Vector2(x, y)));
		}

		static CogUnitController Spawn(CogCombatPlayerController player, long id, int x, int y)
		{
			return Combat.SpawnUnit(player, null, id, new Vector2(x, y), CogConstants.SpawnType.ScenarioSetup, 0, 1);
		}

		[Fact]
		public void TheBotDeploysMovesAndEndsItsTurnWhichTheServerKeeps()
		{
			string name = PlayCampaignLevel();
			// The unit at (10, 6) belongs to the bot and is expected to move away.
			CogUnitController imp = UnitAt(10, 6);
			Vector2 heroTile = Bot.hero.GetTile();
			List<CogUnitController> deployed = new List<CogUnitController>();
			List<Vector2> deployedAt = new List<Vector2>();
			// Each spawn is recorded with its tile at spawn time, because units may move
			// afterwards.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitSpawned", d =>
			{
				deployed.Add((CogUnitController)d["unit"]);
				deployedAt.Add(((CogUnitController)d["unit"]).GetTile());
			});
			BotTurn();
			Assert.NotEmpty(deployed);
			Assert.All(deployed, u => Assert.Equal(Bot, u.ControllingPlayer));
			Assert.All(deployedAt, t => Assert.Contains(Bot.spawnPoints, s => s.CurrentTile == t));
			Assert.NotEqual(new Vector2(10, 6), imp.GetTile());
			Assert.NotEqual(heroTile, Bot.hero.GetTile());
			// the gems the deployments left go to the bot's hero
			Assert.Equal(2 - deployed.Sum(u => u.UnitData.DeployCostAmethyst), Bot.hero.GetTotalResourceCount());
			GameServerStandIn.Game game = MatchesTests.Server(s => s.Games.Single(g => g.Of(s.FindUser(name).Id) != null));
			// The server keeps two turns: the player's, under the account id, and the bot's, under
			// -1.
			Assert.Equal(new long[] { MatchesTests.Server(s => s.FindUser(name).Id), -1 }, game.Turns.Select(t => t.UserId));
			Assert.Contains("\"PlayerID\":2", game.Turns[1].Delta);
		}

		[Fact]
		public void TheBotAttacksAnEnemyInReachAndWorksANeutralMineBesideIt()
		{
			PlayCampaignLevel();
			// An axeman of the player stands at (9, 6). A bot unit at (7, 2) is next to the mine
			// at (7, 1).
			CogUnitController axeman = Spawn(Combat.playerOne, 11, 9, 6);
			Spawn(Bot, 31, 7, 2);
			CogMineController mine = CogMapController.Instance.mines.Find(m => m.GetTile() == new Vector2(7, 1));
			BotTurn();
			// Any damage passes: the axeman is either dead or below its 6 hit points.
			Assert.True(axeman.IsDead() || axeman.GetCurrentHitPoints() < 6, "the axeman was not attacked");
			Assert.Equal(Bot, mine.ControllingPlayer);
			Assert.Equal(1, mine.Progress);
		}

		[Fact]
		public void TheBotStopsWhenItsActionPointsAreSpent()
		{
			PlayCampaignLevel();
			UnitAt(10, 6).Die();
			CogUnitController axeman = Spawn(Combat.playerOne, 11, 6, 2);
			Spawn(Bot, 31, 7, 2);
			CogMineController mine = CogMapController.Instance.mines.Find(m => m.GetTile() == new Vector2(7, 1));
			// least starts at the full action points per turn and only ever falls.
			int least = CogGamePhaseController.apPerTurn;
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBotTurnBegin", d =>
			{
				// When the bot's turn starts, the hero can neither move nor attack, the hand is
				// empty and 1 action point remains. That point should go to the mine, and the bot
				// should then stop at 0.
				Bot.hero.AddDisableMove();
				Bot.hero.AddDisableAttack();
				Bot.deckController.ClearHand();
				while (Phase.actionPoints > 1) Phase.UseAp();
			});
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogPhaseInfoUpdated", d =>
			{
				if (Phase.activePlayer == Bot && Phase.currentPhase == CogGamePhaseController.Phase.Assault) least = Math.Min(least, Phase.actionPoints);
			});
			BotTurn();
			Assert.Equal(1, mine.Progress);
			Assert.Equal(0, least);
			// The axeman keeps its full 6 hit points because no point was left to attack it.
			Assert.Equal(6, axeman.GetCurrentHitPoints());
		}

		[Fact]
		public void TheBotCastsItsSpellAtAnEnemyAndPaysForItOnce()
		{
			PlayCampaignLevel();
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBotTurnBegin", d =>
			{
				Bot.deckController.ClearHand();
				// The bot's hand is reduced to the fireball from its deck, and 2 amethyst are
				// added to pay for it.
				Bot.deckController.DealCard(Bot.deckController.DeckState.First(c => c.CardData.CardID == "embercult_fireball"));
				Phase.AddResources(CogConstants.ResourceType.Amethyst, 2);
			});
			int hp = Combat.playerOne.hero.GetCurrentHitPoints();
			BotTurn();
			Assert.True(Combat.playerOne.hero.GetCurrentHitPoints() < hp, "the fireball missed the hero");
			// Paying once leaves the hero's 4 resources at 2.
			Assert.Equal(4 - 2, Bot.hero.GetTotalResourceCount());
		}

		[Fact]
		public void TheBotsWinningAttackEndsTheGameInDefeat()
		{
			string name = PlayCampaignLevel();
			foreach (CogUnitController shrine in Combat.playerOne.shrines.ToList())
			{
				shrine.Die();
			}
			// With no shrines and the hero at 1 hit point, the bot unit spawned at (4, 6) is
			// expected to win.
			Combat.playerOne.hero.SetCurrentHitPoints(1);
			Spawn(Bot, 32, 4, 6);
			Player.Click("NextPhaseButton");
			Game.Until(() => MatchesTests.Active(Reward), "the turn's rewards", 30);
			Game.Run(0.5f);
			Player.Click(Reward);
			Game.Until(() => MatchesTests.Active("GameOverModal(Clone)/GameOverContent/OutcomeLabel"), "the game's end", 60);
			MatchesTests.Shows("Defeated");
			// The server must also mark the game as ended.
			Game.Until(() => MatchesTests.Server(s => s.Games.Single(g => g.Of(s.FindUser(name).Id) != null).Ended), "the game's end on the server");
		}
	}
}
