// Tests of the tutorials and the text scenario loader.
using System;
using System.Collections.Generic;
using System.Linq;
using CogScenario;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test runs with asset bundles off and the simulated player at five times speed. Dispose
	/// restores both, because they are static settings and would otherwise stay changed for later
	/// tests.
	/// </summary>
	public class TutorialTests : IDisposable
	{
		/// <summary>
		/// Path prefix of the dialog that opens when a tutorial ends.
		/// </summary>
		const string Complete = "TutorialCompleteDialog(Clone)/";
		/// <summary>
		/// These shortcuts read the singleton again on each use. That matters after a reload: a
		/// test tells a replay apart by comparing the old and new Phase instances.
		/// </summary>
		static CogCombatController Combat { get { return CogCombatController.Instance; } }
		static CogGamePhaseController Phase { get { return CogGamePhaseController.Instance; } }

		public TutorialTests() { CogAssetController.UseAssetBundles = false; Player.Speed = 5; }
		public void Dispose() { CogAssetController.UseAssetBundles = true; Player.Speed = 1; }

		static void AwaitAssault()
		{
			// The tutorial counts as ready once a phase controller exists, it is in the Assault
			// phase and an objective is on screen, waiting up to 60 seconds. The null check covers
			// the time before any phase controller exists.
			Game.Until(() => Phase != null && Phase.currentPhase == CogGamePhaseController.Phase.Assault && Player.Find("TutorialGui/ObjectivesContainer/Objective(Clone)") != null, "the tutorial's first assault", 60);
			Game.Run(0.5f);
		}

		static string Text(string path)
		{
			return Player.Find(path).GetComponent<CogTextMesh>().text;
		}

		// a card of the hand's shown page, paging right as the player does until one shows
		static CogCombatCardBehavior Card(string cardId)
		{
			// The hand is checked up to three times, clicking the right arrow and waiting after
			// each miss. After the third miss the arrow has been clicked three times and null is
			// returned.
			for (int page = 0; page < 3; page++)
			{
				// Only cards whose objects are active count, so a matching card on a hidden page
				// is not returned.
				CogCombatCardBehavior card = Combat.playerOne.deckController.GetHand().Find(c => c.CardData.CardID == cardId && c.gameObject.activeInHierarchy);
				if (card != null)
				{
					return card;
				}
				Player.Click("CombatGui/Deck/RightArrow");
				Game.Run(0.5f);
			}
			return null;
		}

		static CogUnitController UnitAt(int x, int y)
		{
			// A unit counts as being at (x, y) when any of its occupied tiles is that vector, so a
			// unit that covers several tiles is found from each of them. The first match is
			// returned, or null if there is none.
			return Combat.GetAllUnits().Find(u => u.GetOccupiedTiles().Contains(new Vector2(x, y)));
		}

		static GameObject Tile(int x, int y)
		{
			// The map's GetTile takes y first, so the arguments are swapped: Tile(8, 6) asks
			// GetTile for (6, 8).
			return CogMapController.Instance.GetTile((short)y, (short)x);
		}

		static bool Checked(int objective)
		{
			// The objective number is put after "#" in the path as it is given. The mark counts as
			// checked when its MeshRenderer is enabled.
			return Player.Find("ObjectivesContainer/Objective(Clone)/Checkmark#" + objective).GetComponent<MeshRenderer>().enabled;
		}

		// the player's moves for the two objectives: a soldier deployed, then the imp crushed by two boulders (cheat keys give the gold)
		static void DeployASoldier()
		{
			CogCombatCardBehavior axeman = Card("stonehold_axeman");
			Player.Click(axeman.gameObject);
			Game.Run(0.5f);
			// The selected card is dragged onto the first showing tile that is a spawn-soldier
			// tile.
			Player.Drag(axeman.gameObject, CogMapController.showingTiles.Find(t => t is CogTargetSpawnSoldierTile).gameObject);
			Game.Run(0.5f);
		}

		static void DestroyTheImp()
		{
			Player.Key(KeyCode.R);
			Player.Key(KeyCode.D);
			// Two boulders are dropped on the tile at (8, 6). The two-second run after each lets
			// the cast play out before the next card is looked up.
			for (int i = 0; i < 2; i++)
			{
				CogCombatCardBehavior boulder = Card("stonehold_boulder");
				Player.Click(boulder.gameObject);
				Game.Run(0.5f);
				Player.Drag(boulder.gameObject, Tile(8, 6));
				Game.Run(2f);
			}
		}

		[Fact]
		public void TheFirstTutorialGuidesEachObjectiveAndEndsWithItsRewards()
		{
			// The first objective gets one extra event, an arrow pointing right at the options
			// button, which the later Find of OptionsButton/ArrowRight(Clone) checks for.
			PlayWithEvents(null, new TutorialEvent[] { new ArrowToGuiEvent { targetName = "OptionsButton", direction = ArrowEvent.ArrowDirection.Right } });
			string name = CogNetwork.CogSession.GetUsername();
			Assert.Equal("stonehold", CogMapController.Instance.MapData.CardID);
			Assert.Equal(CogConstants.GameType.Tutorial, CogGameManager.Instance.CurrentGameType);
			Assert.Equal("Deploy a soldier", Text("ObjectivesContainer/Objective(Clone)/Name"));
			Assert.Equal("Destroy an enemy unit", Text("ObjectivesContainer/Objective(Clone)/Name#2"));
			Assert.False(Checked(1));
			Assert.Equal("Basic Training", Text("TutorialDialog(Clone)/Title"));
			Assert.Equal("Drag a soldier card from your hand onto a glowing spawn tile.", Text("TutorialDialog(Clone)/MessageLabel"));
			Assert.NotNull(Player.Find("ArrowDown(Clone)"));
			Assert.NotNull(Player.Find("OptionsButton/ArrowRight(Clone)"));
			// During the first objective only unit cards carry a highlight; during the second only
			// spell cards do.
			Assert.All(Combat.playerOne.deckController.GetHand(), c => Assert.Equal(c.CardData.CardType == CogConstants.CardType.Unit, c.highlightObject != null));
			Player.Click("TutorialDialog(Clone)/OKButton");
			Game.Run(1);
			Assert.Null(Player.Find("TutorialDialog(Clone)"));

			DeployASoldier();
			Game.Run(1);
			Assert.True(Checked(1));
			Assert.False(Checked(2));
			Assert.Null(Player.Find("ArrowDown(Clone)"));
			Assert.Null(Player.Find("ArrowRight(Clone)"));
			Assert.Equal("Now cast a spell on an enemy unit to destroy it.", Text("TutorialDialog(Clone)/MessageLabel"));
			Assert.All(Combat.playerOne.deckController.GetHand(), c => Assert.Equal(c.CardData.CardType == CogConstants.CardType.Spell, c.highlightObject != null));
			DestroyTheImp();
			Assert.Null(Player.Find("Highlight(Clone)"));
			Game.Until(() => MatchesTests.Active(Complete + "RewardsContent/OkButton"), "the tutorial's rewards");
			Assert.True(Checked(2));
			// The server counts one completion of goal 1 for this player.
			Assert.Equal(1, MatchesTests.Server(s => s.FindUser(name).Goals.Single(g => g.GoalId == 1).Count));
			// There is no next tutorial, so the Next button stays hidden.
			Assert.False(MatchesTests.Active(Complete + "RewardsContent/NextButton"));

			Player.Click(Complete + "RewardsContent/OkButton");
			MatchesTests.Shows("You have finished all the tutorials.");
			Player.Click(Complete + "CompleteContent/MainMenuButton");
			Game.Until(() => Application.loadedLevelName == "Menu" && Player.Find("MainMenuContents(Clone)") != null, "the main menu", 20);
		}

		[Fact]
		public void TheTutorialTabStartsATutorialWhoseExitLeadsBackToTheTab()
		{
			Game.Start();
			string name = Game.NewPlayer(2);
			MatchesTests.OpenCurrentGames(name);
			Player.Click(MatchesTests.Menu + "Tabs/TutorialsTab");
			Game.Until(() => MatchesTests.Active("GameListing_Tutorial(Clone)/PlayButton"), "the tutorial listing");
			Player.Click("GameListing_Tutorial(Clone)/PlayButton");
			AwaitAssault();
			Assert.Equal(CogConstants.GameType.Tutorial, CogGameManager.Instance.CurrentGameType);
			Assert.Equal(1, Combat.playerOne.hero.UnitData.id);
			Assert.Equal("tutorial_1", CogScenarioController.Instance.CurrentLevelData.ScenarioName);
			Player.Click("LowerRight/ExitButton/ExitButton");
			Game.Until(() => MatchesTests.Active("GameListing_Tutorial(Clone)/PlayButton"), "the tutorial tab", 20);
		}

		[Fact]
		public void ACompletedTutorialIsReplayedWithoutRewardsAndLeadsToTheCampaigns()
		{
			Game.Start();
			string name = Game.NewPlayer(1);
			bool done = false;
			// The listener sets done when the client is told of the goal's completion. Completing
			// goal 1 directly makes the tutorial count as done once before it is replayed.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGoalCompleted", d => done = true);
			CogNetwork.CogNetworkController.Instance.Send(new CogNetwork.AccountService.CompleteGoalsRequest { goalIds = new List<long> { 1 }, factionId = 1 });
			Game.Until(() => done, "the first completion");
			MatchesTests.OpenCurrentGames(name);
			Player.Click(MatchesTests.Menu + "Tabs/TutorialsTab");
			Game.Until(() => MatchesTests.Active("GameListing_Tutorial(Clone)/CompletedBanner"), "the completed tutorial");
			MatchesTests.Shows("Replay");
			Player.Click("GameListing_Tutorial(Clone)/PlayButton");
			AwaitAssault();
			DeployASoldier();
			DestroyTheImp();
			Game.Until(() => MatchesTests.Active(Complete + "NoRewardsContent/OkButton"), "the end without rewards");
			// The replay adds a second completion even though it gives no rewards.
			Assert.Equal(2, MatchesTests.Server(s => s.FindUser(name).Goals.Single(g => g.GoalId == 1).Count));
			Player.Click(Complete + "NoRewardsContent/OkButton");
			Player.Click(Complete + "CompleteContent/CampaignButton");
			Game.Until(() => MatchesTests.Active("GameListing_Campaign(Clone)/PlayButton"), "the campaigns", 20);
		}

		/// <summary>The first tutorial as its listing starts it, its scenario and objectives (as loaded) changed first: the events of each objective added.</summary>
		static void PlayWithEvents(Action<ScenarioAsset> scenario, params TutorialEvent[][] events)
		{
			Game.Start();
			Game.NewPlayer(1);
			// scenario can edit the scenario asset loaded from Resources before LoadScenario runs;
			// null leaves the asset as it is.
			scenario?.Invoke(Resources.Load("Scenarios/TutorialScenarios/tutorial_1") as ScenarioAsset);
			CogTutorialAbilityFunction[] objectives = Resources.Load<GameObject>("Scenarios/TutorialScenarios/tutorial_1_logic").GetComponents<CogTutorialAbilityFunction>();
			// The events in events[i] are added to the i-th objective component, so events may
			// have no more entries than there are objectives.
			for (int i = 0; i < events.Length; i++)
			{
				foreach (TutorialEvent e in events[i]) objectives[i].AddEvent(e);
			}
			// Starts the first tutorial's data the same way its listing does.
			CogScenarioController.Instance.LoadScenario(CogDataManager.GetTutorialData()[0]);
			AwaitAssault();
		}

		[Fact]
		public void RestrictionsKeepSelectionMovesAndTargetsToTheTutorialsPath()
		{
			// Player one gets an extra unit with DBId 11 at column 4, row 6. Selection is limited
			// to axemen, moves to (5, 6) and targets to the imp.
			PlayWithEvents(a => a.player1.units.Add(new ScenarioUnit { DBId = 11, col = 4, row = 6 }), new TutorialEvent[]
			{
				new RestrictSelectionEvent { Targets = new List<string> { "stonehold_axeman" } },
				new RestrictMovementEvent { Destinations = new List<Vector2> { new Vector2(5, 6) } },
				new RestrictTargetsEvent { Targets = new List<string> { "embercult_imp" } }
			});
			Player.Key(KeyCode.R);
			Player.Key(KeyCode.D);
			CogUnitController vex = Combat.playerTwo.hero;
			CogCombatCardBehavior boulder = Card("stonehold_boulder");
			Player.Click(boulder.gameObject);
			Game.Run(0.5f);
			// The target rule refuses a boulder aimed at the enemy hero, so its hit points stay at
			// their maximum.
			Player.Drag(boulder.gameObject, Tile((int)vex.GetTile().x, (int)vex.GetTile().y));
			Game.Run(1);
			Assert.Equal(vex.GetMaxHitPoints(), vex.GetCurrentHitPoints());
			Player.Click(boulder.gameObject);
			Game.Run(0.5f);
			Player.Drag(boulder.gameObject, Tile(8, 6));
			// Aimed at the imp, the boulder is allowed and the imp's hit points fall below 4.
			Game.Until(() => Combat.GetAllUnits().Find(u => u.UnitData.CardID == "embercult_imp").GetCurrentHitPoints() < 4, "the boulder on the imp");

			CogUnitController axeman = UnitAt(4, 6);
			Player.Click(Tile(2, 6));
			// Selection is limited to the axeman, so a click at (2, 6) must leave no hero tiles
			// showing.
			Assert.Empty(CogMapController.showingHeroTiles);
			Player.Click(Tile(4, 6));
			Player.Click(Tile(4, 5));
			Game.Run(1);
			// The move to (4, 5) is refused, so the axeman is still at (4, 6). Only (5, 6) then
			// moves it.
			Assert.Equal(new Vector2(4, 6), axeman.GetTile());
			Player.Click(Tile(5, 6));
			Game.Until(() => axeman.GetTile() == new Vector2(5, 6), "the allowed move");
		}

		[Fact]
		public void OutOfActionPointsTheTutorialIsFailedAndPlayedAgain()
		{
			PlayWithEvents(null);
			Assert.Null(Player.Find("NextPhaseButton"));
			Assert.NotNull(Player.Find("LowerRight/TutorialRetryButton"));
			// Spends every action point one by one until none is left, which fails the tutorial.
			while (Phase.actionPoints > 0)
			{
				Phase.UseAp();
			}
			Game.Run(0.1f);
			MatchesTests.Shows("You are out of moves. Try again?");
			// The current controller is kept so the replay can be detected by a new Phase instance
			// appearing.
			CogGamePhaseController failed = Phase;
			Player.Click("TutorialFailedDialog(Clone)/ReplayButton");
			Game.Until(() => Phase != failed, "the tutorial again", 30);
			AwaitAssault();
			Assert.Null(Player.Find("TutorialFailedDialog(Clone)"));
			// The replay starts with a full set of action points and the first objective
			// unchecked.
			Assert.Equal(CogGamePhaseController.apPerTurn, Phase.actionPoints);
			Assert.False(Checked(1));

			CogGamePhaseController before = Phase;
			// The retry button reloads the tutorial in the same way.
			Player.Click("LowerRight/TutorialRetryButton");
			Game.Until(() => Phase != before, "the tutorial's reload", 30);
			AwaitAssault();
			Assert.NotNull(Player.Find("LowerRight/TutorialRetryButton"));
		}

		[Fact]
		public void ObjectivesTranscendTheHeroHoldItsMovesAndStartTheNextPhase()
		{
			object transcended = null;
			// The listener is added through the scenario hook, so it is in place before the
			// scenario loads and the transcend event fires. It keeps the notification's "unit".
			PlayWithEvents(a => CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogHeroTranscended", d => transcended = d["unit"]), new TutorialEvent[]
			{
				new TranscendHeroEvent { HeroId = "daggan_hammerhold" },
				new UnitDisablingEvent { cardIdToDisable = "daggan_hammerhold", disableMovement = true }
			}, new TutorialEvent[]
			{
				new StartNextPhaseEvent()
			});
			Assert.Same(Combat.playerOne.hero, transcended);
			Assert.False(Combat.playerOne.hero.CanMove);
			DeployASoldier();
			// Deploying the soldier completes the first objective, and that frees the hero's
			// movement again.
			Assert.True(Combat.playerOne.hero.CanMove);
			Game.Until(() => Phase.activePlayer == Combat.playerTwo, "the next turn", 20);
		}

		[Fact]
		public void TheScenarioButtonLoadsItsTextScenarioIntoTheMatch()
		{
			CombatTests.Open();
			// The boulders in the hand are counted before loading, so the scenario's own card can
			// be told apart.
			int boulders = Combat.playerOne.deckController.GetHand().Count(c => c.CardData.CardID == "stonehold_boulder");
			Player.Click("LowerRight/LoadScenarioButton");
			Game.Until(() => Phase.activePlayer == Combat.playerOne && Phase.currentPhase == CogGamePhaseController.Phase.Assault, "the scenario's first assault", 30);
			Assert.Equal("stonehold_axeman", UnitAt(4, 6).UnitData.CardID);
			Assert.Equal(Combat.playerOne, UnitAt(4, 6).ControllingPlayer);
			Assert.Equal("embercult_imp", UnitAt(10, 6).UnitData.CardID);
			Assert.Equal(Combat.playerTwo, UnitAt(10, 6).ControllingPlayer);
			// Loading the scenario puts exactly one more boulder into the hand.
			Assert.Equal(boulders + 1, Combat.playerOne.deckController.GetHand().Count(c => c.CardData.CardID == "stonehold_boulder"));
		}
	}
}
