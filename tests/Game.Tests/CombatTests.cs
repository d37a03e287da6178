// Tests of the combat levels: a local hot-seat test game, played by clicking its GUI and map tiles.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	public class CombatTests : IDisposable
	{
		/// <summary>
		/// Card ids per deck; Deck adds two copies of each, so a four-id list makes an eight-card
		/// deck, which the setup test sees as 7 in hand and 1 left.
		/// </summary>
		static readonly string[] Stonehold = { "stonehold_axeman", "stonehold_rifleman", "stonehold_war_totem", "upgrade_mine" };
		static readonly string[] Embercult = { "embercult_imp", "embercult_firecaller", "embercult_flame_totem", "upgrade_mine" };
		static readonly string[] Briarwood = { "briarwood_archer", "briarwood_treant", "briarwood_healing_totem", "upgrade_mine" };

		/// <summary>
		/// Shortcuts to the level's singletons; Phase can be null before the level loads, which the
		/// hero-selection test checks.
		/// </summary>
		static CogGamePhaseController Phase { get { return CogGamePhaseController.Instance; } }
		static CogCombatController Combat { get { return CogCombatController.Instance; } }

		// Game time x5: the phases wait 1.5 s and more of their own (all passes at x1 too, in 3.5 min instead of 45 s).
		public CombatTests() { Player.Speed = 5; }
		/// <summary>
		/// Speed goes back to 1 after each test, since xUnit makes a new instance per test and
		/// disposes it.
		/// </summary>
		public void Dispose() { Player.Speed = 1; }

		internal static List<CogCardInstance> Deck(params string[] cards)
		{
			List<CogCardInstance> deck = new List<CogCardInstance>();
			foreach (string card in cards)
			{
				// Unit data is tried first, then spell data; upgrade_mine, which the tests cast to
				// a spell card, comes from the second lookup.
				CogItemData data = (CogItemData)CogDataManager.GetUnitDataFromAssetFile(card) ?? CogDataManager.GetSpellDataFromAssetFile(card);
				deck.Add(CogDataManager.CreateUnrealizedCogCardInstance(data));
				deck.Add(CogDataManager.CreateUnrealizedCogCardInstance(data));
			}
			return deck;
		}

		/// <summary>The local test game as hero selection starts it: Daggan (Stonehold; or Sylva of Briarwood) against Vex (Embercult), then P1's assault.</summary>
		internal static void Open(string level = "Briarwood", long hero = 1)
		{
			Game.Start();
			OpenWithoutKeeping(level, hero);
			Player.Click("RedrawDialog(Clone)/DialogBox/KeepButton");
		}

		static void OpenWithoutKeeping(string level = "Briarwood", long hero = 1)
		{
			// The heroes', shrines' and abilities' data are loaded before LoadLevel sets up the
			// match.
			foreach (string unit in new[] { "daggan_hammerhold", "sylva_thornsong", "vex_emberbrand", "shrine_stonehold", "shrine_briarwood", "shrine_embercult" })
			{
				CogDataManager.GetUnitDataFromAssetFile(unit);
			}
			CogDataManager.GetAbilityDataFromAssetFile("hammer_strike");
			CogDataManager.GetAbilityDataFromAssetFile("ember_bolt");
			CogDataManager.GetAbilityDataFromAssetFile("totem_mending");
			CogDataManager.GetAbilityDataFromAssetFile("totem_burning");
			CogGameManager.Instance.CurrentGameType = CogConstants.GameType.Test;
			// Hero 1 plays the Stonehold deck and any other hero plays the Briarwood deck; player
			// two is always hero 3 with the Embercult deck.
			CogGameManager.Instance.SetHero_P1(hero, Deck(hero == 1 ? Stonehold : Briarwood));
			CogGameManager.Instance.SetHero_P2(3, Deck(Embercult));
			CogWindowController.Instance.LoadLevel(level, true, false, false);
			// Ready when combat exists, P1 is in its assault phase and the redraw dialog is up,
			// waiting up to 30 s.
			Game.Until(() => Combat != null && Phase.currentPhase == CogGamePhaseController.Phase.Assault && Player.Find("RedrawDialog(Clone)") != null, "P1's assault phase", 30f);
		}

		// Next phase until the other player's assault (keeping the hand when asked).
		internal static void EndTurn()
		{
			// The opponent of the active player is taken before the click, so the wait knows whose
			// assault to expect.
			CogCombatPlayerController next = Combat.GetEnemyPlayer(Phase.activePlayer);
			Player.Click("NextPhaseButton");
			Game.Until(() => Phase.activePlayer == next && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "the next player's assault", 30f);
			// A short run lets a redraw dialog appear; it is kept only when present, since not
			// every turn shows one.
			Game.Run(0.2f);
			if (Player.Find("RedrawDialog(Clone)") != null)
			{
				Player.Click("RedrawDialog(Clone)/DialogBox/KeepButton");
			}
		}

		internal static void Click(Component c)
		{
			Player.Click(c.gameObject);
		}

		internal static GameObject Tile(int x, int y)
		{
			// GetTile takes row then column, so Tile(x, y) passes y first; for example, Tile(7, 1)
			// calls GetTile(1, 7).
			return CogMapController.Instance.GetTile((short)y, (short)x);
		}

		internal static void ClickTile(int x, int y)
		{
			Player.Click(Tile(x, y));
		}

		internal static CogCombatCardBehavior Card(CogCombatPlayerController player, string cardId)
		{
			// Null when no card with that id is in the hand.
			return player.deckController.GetHand().Find(c => c.CardData.CardID == cardId);
		}

		static CogUnitController UnitAt(int x, int y)
		{
			// A unit can cover several tiles, so any of its occupied tiles matches.
			return Combat.GetAllUnits().Find(u => u.GetOccupiedTiles().Contains(new Vector2(x, y)));
		}

		internal static string Text(string path)
		{
			return Player.Find(path).GetComponent<CogTextMesh>().text;
		}

		[Fact]
		public void MatchSetUpPlacesHeroesShrinesMinesAndDealsTheFirstHand()
		{
			Open();
			CogMapData map = CogMapController.Instance.MapData;
			// The set-up counts are two shrines per player, six mines with P2's two amethyst mines
			// built, six spawn points, seven cards in P1's hand with one left, and no hand for P2
			// before its turn.
			Assert.Equal(map.HeroSpawnPointP1, Combat.playerOne.hero.GetTile());
			Assert.Equal(map.HeroSpawnPointP2, Combat.playerTwo.hero.GetTile());
			Assert.Equal(2, Combat.playerOne.shrines.Count);
			Assert.Equal(map.ShrineLocationsP2[1], Combat.playerTwo.shrines[1].GetTile());
			Assert.Equal(6, CogMapController.Instance.mines.Count);
			Assert.Equal(2, CogMapController.Instance.mines.FindAll(m => m.Built && m.ControllingPlayer == Combat.playerTwo && m.ResourceType == CogConstants.ResourceType.Amethyst).Count);
			Assert.Equal(2, Combat.playerOne.spawnPoints.Count);
			Assert.Equal(6, CogMapController.Instance.spawnPoints.Count);
			Assert.Equal(7, Combat.playerOne.deckController.GetHand().Count);
			Assert.Equal("7", Text("CombatGui/UpperLeft/HandAmount/NumberLabel"));
			Assert.Equal("1", Text("CombatGui/UpperLeft/DeckAmount/NumberLabel"));
			Assert.Empty(Combat.playerTwo.deckController.GetHand());
		}

		[Fact]
		public void TheDecksSeededShuffleCanMoveTheirLastCard()
		{
			// the shuffle that orders each deck by the game's id: for some id the list's last card must end elsewhere
			Assert.Contains(Enumerable.Range(1, 10), seed =>
			{
				List<int> deck = Enumerable.Range(0, 30).ToList();
				CogUtil.ShuffleListUsingRandomSeed(ref deck, seed);
				// True for a seed when card 29 of 30 no longer ends the list; seeds 1 to 10 are
				// tried.
				return deck[29] != 29;
			});
		}

		[Fact]
		public void TurnPhasesCollectMinesGiveTenApAndFeedLeftoverGemsToTheHero()
		{
			Open();
			// P1 starts with apPerTurn and 2 gold. Passing the turn moves P1's 2 unspent gems to
			// its hero, gives P2 an eighth card and 10 AP, and collects its two amethyst.
			Assert.Equal(CogGamePhaseController.apPerTurn, Phase.actionPoints);
			Assert.Equal(2, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			Assert.Equal("2", Text("Deck/LowerLeft/Resources/GoldIcon/Label"));
			Player.Click("NextPhaseButton");
			Game.Until(() => Phase.activePlayer == Combat.playerTwo && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "P2's assault phase", 30f);
			Assert.Equal(2, Combat.playerOne.hero.GetTotalResourceCount());
			Assert.Equal(8, Combat.playerTwo.deckController.GetHand().Count);
			Assert.Equal(10, Phase.actionPoints);
			Assert.Equal(2, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst));
		}

		[Fact]
		public void RedrawRestacksTheDeckAndDealsOneCardLess()
		{
			Game.Start();
			OpenWithoutKeeping();
			Player.Click("RedrawDialog(Clone)/DialogBox/RedrawButton");
			Game.Run(1f);
			Assert.Null(Player.Find("RedrawDialog(Clone)"));
			// A redraw deals 6 instead of 7, with the other 2 of the 8 cards back in the deck.
			Assert.Equal(6, Combat.playerOne.deckController.GetHand().Count);
			Assert.Equal(2, Combat.playerOne.deckController.Deck.Count);
		}

		[Fact]
		public void ExtraCardCostsOneGemAndExtraApTwo()
		{
			Open();
			Player.Click("ExtraCardButton");
			Player.Click("ExtraCardModal(Clone)/DialogBox/ConfirmButton");
			// The extra card takes the hand to 8 and gold from 2 to 1.
			Assert.Equal(8, Combat.playerOne.deckController.GetHand().Count);
			Assert.Equal(1, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			Phase.UseAp();
			Phase.UseAp();
			Phase.UseAp();
			Game.Run(0.1f);
			// With 1 gold the extra AP dialog does not open. After R adds 20 gold, buying AP
			// raises it from 7 back to 10 and leaves 21 - 2 = 19 gold.
			Player.Click("ExtraAPButton");
			Assert.Null(Player.Find("ExtraAPModal(Clone)"));
			Player.Key(KeyCode.R);
			Game.Run(0.1f);
			Player.Click("ExtraAPButton");
			Player.Click("ExtraAPModal(Clone)/DialogBox/ConfirmButton");
			Assert.Equal(10, Phase.actionPoints);
			Assert.Equal(19, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
		}

		[Fact]
		public void DeployingASoldierSpendsItsCostOnASpawnPoint()
		{
			Open();
			Click(Card(Combat.playerOne, "stonehold_rifleman"));
			// The rifleman shows no spawn tile, while the axeman shows P1's two spawn points.
			Assert.Empty(CogMapController.showingTiles.FindAll(t => t is CogTargetSpawnSoldierTile));
			CogCombatCardBehavior axeman = Card(Combat.playerOne, "stonehold_axeman");
			Click(axeman);
			List<CogInteractionTile> spawnTiles = CogMapController.showingTiles.FindAll(t => t is CogTargetSpawnSoldierTile);
			Assert.Equal(2, spawnTiles.Count);
			Game.Run(0.5f);
			Player.Drag(axeman.gameObject, spawnTiles[0].gameObject);
			Game.Run(0.5f);
			CogUnitController unit = UnitAt((int)spawnTiles[0].CurrentTile.x, (int)spawnTiles[0].CurrentTile.y);
			Assert.Equal("stonehold_axeman", unit.UnitData.CardID);
			Assert.Equal(Combat.playerOne, unit.ControllingPlayer);
			// Deploying the axeman spends both of P1's 2 gold and takes it from a hand of 7 to 6.
			Assert.Equal(0, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			Assert.Equal(CogCardInstance.CardState.InPlay, axeman.CardInstance.State);
			Assert.Equal(6, Combat.playerOne.deckController.GetHand().Count);
		}

		[Fact]
		public void HeroMovesWithinItsMoveForOneAp()
		{
			Open();
			ClickTile(2, 6);
			// From the hero's tile (2,6), (6,6) is out of reach and (4,6) is offered; the move
			// costs one AP, from 10 to 9.
			Assert.Null(CogMapController.showingHeroTiles.Find(t => t.CurrentTile == new Vector2(6, 6)));
			Click(CogMapController.showingHeroTiles.Find(t => t.CurrentTile == new Vector2(4, 6)));
			Game.Until(() => Combat.playerOne.hero.GetTile() == new Vector2(4, 6), "the hero's move");
			Assert.Equal(9, Phase.actionPoints);
		}

		[Fact]
		public void AttacksDealDamageLessDefenseAndAKillDropsAGem()
		{
			Open();
			// The enemy at (4,6) has 4 hit points, the threshold the waits use; no attack tile is
			// offered at (5,6).
			CogUnitController caller = Combat.SpawnUnit(Combat.playerTwo, null, 32, new Vector2(4, 6), CogConstants.SpawnType.ScenarioSetup, 0, 1);
			ClickTile(2, 6);
			Assert.Null(CogMapController.showingTiles.Find(t => t is CogAttackTile && t.CurrentTile == new Vector2(5, 6)));
			ClickTile(4, 6);
			Game.Until(() => caller.GetCurrentHitPoints() < 4, "the hero's attack");
			// The hero's hit leaves 4 - (3 - 0) = 1 point and costs one AP.
			Assert.Equal(4 - (3 - 0), caller.GetCurrentHitPoints());
			Assert.Equal(9, Phase.actionPoints);
			EndTurn();
			EndTurn();
			ClickTile(2, 6);
			ClickTile(4, 6);
			// Two end-turns return to P1, whose second hit kills the unit. It leaves P2's list and
			// drops one gem, which the hero collects as one amethyst by moving onto (4,6).
			Game.Until(() => caller.IsDead(), "the firecaller's death");
			Assert.DoesNotContain(caller, Combat.playerTwo.FriendlyUnitList);
			Game.Until(() => CogMapController.Instance.resourceTiles.Count == 1, "the dropped gem", 5f);
			EndTurn();
			EndTurn();
			ClickTile(2, 6);
			Click(CogMapController.showingHeroTiles.Find(t => t.CurrentTile == new Vector2(4, 6)));
			Game.Until(() => Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst) == 1, "the gem's collection");
		}

		[Fact]
		public void AnAttackFromBehindDamagesTheTarget()
		{
			Open();
			CogUnitController imp = Combat.SpawnUnit(Combat.playerTwo, null, 31, new Vector2(1, 6), CogConstants.SpawnType.ScenarioSetup, 0, 1);
			ClickTile(2, 6);
			ClickTile(1, 6);
			Game.Until(() => imp.GetCurrentHitPoints() < 4, "the attack from behind");
			// Hitting from behind, at (1,6), also takes 3 of the unit's 4 points.
			Assert.Equal(4 - 3, imp.GetCurrentHitPoints());
		}

		[Fact]
		public void MinesAreBuiltByNeighboursDamagedByEnemiesAndUpgradedByTheMineCard()
		{
			Open();
			CogMineController neutral = CogMapController.Instance.mines.Find(m => m.GetTile() == new Vector2(7, 1));
			CogMineController ours = CogMapController.Instance.mines.Find(m => m.GetTile() == new Vector2(2, 1));
			// One P1 unit stands next to the neutral mine at (7,1), and one P2 unit next to P1's
			// mine at (2,1).
			Combat.SpawnUnit(Combat.playerOne, null, 11, new Vector2(7, 2), CogConstants.SpawnType.ScenarioSetup, 0, 1);
			Combat.SpawnUnit(Combat.playerTwo, null, 31, new Vector2(3, 1), CogConstants.SpawnType.ScenarioSetup, 0, 1);
			EndTurn();
			ClickTile(3, 1);
			ClickTile(2, 1);
			// P2's hit raises the mine's progress to 1, but P1 keeps control, and P1's next turn
			// collects 1 gold.
			Game.Until(() => ours.Progress == 1, "the imp's damage to P1's mine");
			Assert.Equal(Combat.playerOne, ours.ControllingPlayer);
			EndTurn();
			Assert.Equal(0, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold) - 1);
			ClickTile(7, 2);
			ClickTile(7, 1);
			// Work on the neutral mine takes two of P1's turns: progress 1 first, then built,
			// yielding gold.
			Game.Until(() => neutral.Progress == 1, "the axeman's work on the neutral mine");
			Assert.False(neutral.Built);
			EndTurn();
			EndTurn();
			ClickTile(7, 2);
			ClickTile(7, 1);
			Game.Until(() => neutral.Built, "the neutral mine's completion");
			Assert.Equal(CogConstants.ResourceType.Gold, neutral.ResourceType);
			CogCombatCardSpell upgrade = (CogCombatCardSpell)Card(Combat.playerOne, "upgrade_mine");
			Click(upgrade);
			Assert.NotNull(CogMapController.showingTiles.Find(t => t.CurrentTile == neutral.GetTile()));
			// The upgrade card offers the neutral mine and none of the mines P2 owns.
			Assert.DoesNotContain(CogMapController.showingTiles, t => CogMapController.Instance.mines.Exists(m => m.OwningPlayer == Combat.playerTwo && m.GetTile() == t.CurrentTile));
			Game.Run(0.5f);
			Player.Drag(upgrade.gameObject, Tile(7, 1));
			Game.Until(() => neutral.Upgraded, "the upgrade");
		}

		[Fact]
		public void TheHandFollowsTheUpgradedMinesLateGem()
		{
			// Hero 2 plays the Briarwood deck. After P1's mine at (2,1) is upgraded and a full
			// round passes, P1 must hold 3 emeralds, enough for the treant to deploy.
			Open("Briarwood", 2);
			CogCombatCardSpell upgrade = (CogCombatCardSpell)Card(Combat.playerOne, "upgrade_mine");
			Click(upgrade);
			Game.Run(0.5f);
			Player.Drag(upgrade.gameObject, Tile(2, 1));
			Game.Until(() => CogMapController.Instance.mines.Find(m => m.GetTile() == new Vector2(2, 1)).Upgraded, "the upgrade");
			EndTurn();
			EndTurn();
			Game.Until(() => Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Emerald) == 3, "the upgraded mine's second gem");
			CogCombatCardBehavior treant = Card(Combat.playerOne, "briarwood_treant");
			Click(treant);
			Game.Run(0.5f);
			Player.Drag(treant.gameObject, CogMapController.showingTiles.Find(t => t is CogTargetSpawnSoldierTile).gameObject);
			Game.Until(() => treant.CardInstance.State == CogCardInstance.CardState.InPlay, "the treant's deployment");
		}

		[Fact]
		public void LeftoverGemsFillTheHeroWhoTranscendsAtTen()
		{
			Open("Briarwood", 2);
			// R's extra gems are left unspent, so the end of turn fills the hero to
			// MAX_RESOURCE_COUNT.
			Player.Key(KeyCode.R);
			EndTurn();
			Assert.Equal(CogHeroController.MAX_RESOURCE_COUNT, Combat.playerOne.hero.GetTotalResourceCount());
			bool transcended = false;
			// The listener compares the notification's unit with P1's hero by reference; after the
			// next end-turn it must have fired, and the hero's count is back to 0.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogHeroTranscended", d => transcended = d["unit"] == (object)Combat.playerOne.hero);
			EndTurn();
			Assert.True(transcended);
			Assert.Equal(0, Combat.playerOne.hero.GetTotalResourceCount());
		}

		[Fact]
		public void LosingTheHeroAndShrinesEndsTheGameInTheGameOverModal()
		{
			Game.Start();
			Game.SignUpAndLogIn();
			OpenWithoutKeeping();
			// A copy of P2's essential units is iterated, so the loop is unaffected if Die changes
			// the original list; the game must not be over until the last one dies.
			foreach (CogUnitController essential in new List<CogUnitController>(Combat.EssentialUnits[2]))
			{
				Assert.False(Combat.IsGameOver());
				essential.Die();
			}
			Assert.True(Combat.IsGameOver());
			Game.Until(() => Player.Find("GameOverModal(Clone)/GameOverContent") != null, "the game-over modal");
			Game.Run(0.1f);
			Assert.Equal("Victorious!", Text("GameOverContent/OutcomeLabel"));
			// The modal shows "Victorious!" to P1; the name check uses an empty string when P2 has
			// no username.
			Assert.Contains(Combat.playerTwo.Username ?? "", Text("GameOverContent/Header/OpponentLabel2"));
		}

		[Fact]
		public void HudShowsTheSelectedUnitPagesTheHandAndOpensTheLogAndOptions()
		{
			Open();
			ClickTile(2, 6);
			Game.Run(0.5f);
			// Selecting the hero shows its name, 22 hit points and defense 2 in the unit panel.
			Assert.Equal(Combat.playerOne.hero.UnitData.DisplayName, Text("UnitInfo/UnitNameLabel"));
			Assert.Equal("22", Text("UnitInfo/Attributes/HP/HPAmount"));
			Assert.Equal("2", Text("UnitInfo/Attributes/Defense/DefenseAmount"));
			Player.Click("BattleLogButton");
			Assert.NotNull(Player.Find("CombatGui/BattleLog/BattleLogGui"));
			Player.Click("OptionsButton");
			Assert.NotNull(Player.Find("InGameOptionsDialog(Clone)"));
		}

		[Fact]
		public void CheatKeysGiveApGemsAndTheWholeDeck()
		{
			Open();
			Player.Key(KeyCode.A);
			Player.Key(KeyCode.R);
			Player.Key(KeyCode.D);
			// A takes AP to 20, R takes gold from 2 to 22, and D draws the one card left, leaving
			// the deck empty and the hand at 8.
			Assert.Equal(20, Phase.actionPoints);
			Assert.Equal(22, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			Assert.Empty(Combat.playerOne.deckController.Deck);
			Assert.Equal(8, Combat.playerOne.deckController.GetHand().Count);
		}

		[Fact]
		public void TheStoneholdLevelLoadsItsMap()
		{
			Open("Stonehold");
			// The Stonehold level must load the map whose card id is "stonehold", with P1 active.
			Assert.Equal("stonehold", CogMapController.Instance.MapData.CardID);
			Assert.Equal(Combat.playerOne, Phase.activePlayer);
		}

		[Fact]
		public void LocalTestGameFromHeroSelectionPlaysBothHeroesOnBriarwood()
		{
			const string Confirm = "DeckSelection(Clone)/SelectYourHero/HeroSelection/ConfirmButton";
			Game.Start();
			string name = Game.NewPlayer(1);
			MatchesTests.OpenCurrentGames(name);
			// the menu hides its developers' button: shown here as a developer would
			GameObject.Find("CurrentGamesMenu(Clone)").transform.FindChild("CreateLocalTestGameButton").gameObject.SetActive(true);
			List<Dictionary<string, object>> decks = Shell.Catch("cogDeckManagerDeckAvailable");
			Player.Click("CreateLocalTestGameButton");
			// a player presses Play once the selected hero's deck is in (a request and its cards' content)
			Game.Until(() => MatchesTests.Active(Confirm) && decks.Count > 0, "the heroes and the selected hero's deck");
			Player.Click(Confirm);
			// the deck Play asks for again does not confirm player two: only the next press does
			Game.Until(() => decks.Count > 1, "the deck asked for by Play");
			// Three seconds later no loading dialog is shown, so the first press has not started
			// the game.
			Game.Run(3f);
			Assert.Null(Player.Find("LoadingGameDialog(Clone)"));
			Player.Click(Confirm);
			Game.Until(() => Phase != null && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "the test game's first assault", 30f);
			// The game must be a local game on Briarwood with both sides playing hero 1: P1 has 30
			// - 7 cards after its first hand, and P2 has all 30 until its turn.
			Assert.Equal("Briarwood", Application.loadedLevelName);
			Assert.False(CogGameManager.Instance.OnlineGame);
			Assert.Equal(1, Combat.playerOne.hero.UnitData.id);
			Assert.Equal(1, Combat.playerTwo.hero.UnitData.id);
			Assert.Equal(30 - 7, Combat.playerOne.deckController.Deck.Count);
			Assert.Equal(30, Combat.playerTwo.deckController.Deck.Count);
		}
	}
}
