// Tests of spells and abilities in combat, and the parts of moves and attacks that abilities drive: the local test game on Briarwood,
// played by clicking units, the ability panel and map tiles, and by dragging cards, as CombatTests does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Game.Tests.CombatTests;

namespace Game.Tests
{
	/// <summary>
	/// Each test changes two static settings in the constructor and Dispose restores them, so tests
	/// in other classes see asset bundles on and player speed 1 again.
	/// </summary>
	public class AbilityTests : IDisposable
	{
		static CogGamePhaseController Phase { get { return CogGamePhaseController.Instance; } }
		static CogCombatController Combat { get { return CogCombatController.Instance; } }
		static CogCombatPlayerController P1 { get { return Combat.playerOne; } }
		static CogCombatPlayerController P2 { get { return Combat.playerTwo; } }

		public AbilityTests() { CogAssetController.UseAssetBundles = false; Player.Speed = 5; }
		public void Dispose() { CogAssetController.UseAssetBundles = true; Player.Speed = 1; }

		// The local test game on Briarwood, P1 holding a deck of these cards, as CombatTests.Open does.
		static void OpenWith(long hero, params string[] cards)
		{
			Game.Start();
			foreach (string unit in new[] { "daggan_hammerhold", "sylva_thornsong", "vex_emberbrand", "shrine_stonehold", "shrine_briarwood", "shrine_embercult" })
			{
				CogDataManager.GetUnitDataFromAssetFile(unit);
			}
			CogDataManager.GetAbilityDataFromAssetFile("ember_bolt");
			CogGameManager.Instance.CurrentGameType = CogConstants.GameType.Test;
			CogGameManager.Instance.SetHero_P1(hero, Deck(cards));
			CogGameManager.Instance.SetHero_P2(3, Deck("embercult_imp"));
			CogWindowController.Instance.LoadLevel("Briarwood", true, false, false);
			// Waits up to 30 seconds for combat to exist, P1's assault phase to begin and the
			// redraw dialog to show.
			Game.Until(() => Combat != null && Phase.currentPhase == CogGamePhaseController.Phase.Assault && Player.Find("RedrawDialog(Clone)") != null, "P1's assault phase", 30f);
			// Keeping the dealt hand fixes the hand size that the card tests count from.
			Player.Click("RedrawDialog(Clone)/DialogBox/KeepButton");
		}

		// A unit put on the map as a scenario does; it acts from its owner's next assault.
		static CogUnitController Spawn(CogCombatPlayerController player, string card, int x, int y)
		{
			long id = CogDataManager.GetUnitDataFromAssetFile(card).id;
			return Combat.SpawnUnit(player, null, id, new Vector2(x, y), CogConstants.SpawnType.ScenarioSetup, 0, 1);
		}

		static List<Vector2> Tiles<T>() where T : CogInteractionTile
		{
			// Order follows showingTiles, which matters only where a whole list is compared.
			return CogMapController.showingTiles.FindAll(t => t is T).ConvertAll(t => t.CurrentTile);
		}

		static int Defense(CogUnitController unit)
		{
			return unit.GetAttribute(CogConstants.UnitAttribute.Defense);
		}

		// Selects the unit, opens its ability panel and presses Cast.
		static void Cast(int x, int y)
		{
			ClickTile(x, y);
			Game.Run(0.5f);
			Player.Click("ActivatedAbilityButton");
			Game.Run(0.3f);
			Player.Click("CastButton/CastButton");
		}

		static void MoveTo(CogUnitController unit, int x, int y)
		{
			ClickTile((int)unit.GetTile().x, (int)unit.GetTile().y);
			Game.Run(0.3f);
			ClickTile(x, y);
			// This waits only for IsMoving to turn false; the extra 0.3 seconds lets the move
			// settle before the caller asserts.
			Game.Until(() => !unit.IsMoving(), "the move of " + unit.UnitData.CardID);
			Game.Run(0.3f);
		}

		[Fact]
		public void HeroAbilityHitsAnEnemyInRangeForItsApAndGemsThenCoolsDown()
		{
			Open();
			CogHeroController hero = P1.hero;
			CogUnitController imp = Spawn(P2, "embercult_imp", 4, 6);
			Spawn(P2, "embercult_firecaller", 6, 6);
			// Without gold the ability shows its cost of 4 but offers no targets.
			Cast(2, 6);
			Assert.Equal("Hammer Strike", Text("AbilityPanel/AbilityName"));
			Assert.Equal("Deal 3 Physical Damage to an enemy within 2 tiles.", Text("AbilityPanel/AbilityDescription"));
			Assert.Equal("4", Text("CastButton/CastLabel"));
			Assert.Empty(Tiles<CogTargetUnitTile>());
			Player.Click("AbilityPanel/CancelButton");
			// 5 gold covers the cost of 4, so the second Cast press offers targets.
			hero.AddResources(CogConstants.ResourceType.Gold, 5);
			Player.Click("ActivatedAbilityButton");
			Game.Run(0.3f);
			Player.Click("CastButton/CastButton");
			// Only the imp is within 2 tiles of the hero at (2,6); the firecaller at (6,6) is 4
			// away.
			Assert.Equal(new List<Vector2> { new Vector2(4, 6) }, Tiles<CogTargetUnitTile>());
			ClickTile(4, 6);
			Game.Until(() => imp.GetCurrentHitPoints() < 4, "the hammer strike");
			Assert.Equal(4 - 3, imp.GetCurrentHitPoints());
			// The ability costs 2 of the 10 action points, and 5 gold less 4 leaves 1.
			Assert.Equal(10 - 2, Phase.actionPoints);
			Assert.Equal(5 - 4, hero.GetTotalResourceCount());
			// A second use in the same turn is refused.
			Assert.False(hero.UseActivatedAbility());
			// Two ends of turn bring P1's turn back, by which time the cooldown is over.
			EndTurn();
			EndTurn();
			Assert.True(hero.GetActivatedAbility().IsCooledDown());
		}

		[Fact]
		public void SpellsIgnoreDefenseStunForTwoAssaultsAndNeedTheirGems()
		{
			OpenWith(1, "stonehold_boulder", "briarwood_regrowth");
			CogHeroController vex = P2.hero;
			CogCombatCardBehavior boulder = Card(P1, "stonehold_boulder");
			Click(Card(P1, "briarwood_regrowth"));
			Assert.Empty(Tiles<CogTargetUnitTile>());
			Click(boulder);
			// The boulder targets every tile Vex occupies, but not P1's own hero at (2,6).
			Assert.Equal(vex.GetOccupiedTiles().Count, Tiles<CogTargetUnitTile>().Count);
			Assert.DoesNotContain(new Vector2(2, 6), Tiles<CogTargetUnitTile>());
			Game.Run(0.5f);
			Player.Drag(boulder.gameObject, Tile(2, 6));
			Game.Run(0.5f);
			// Dropping on a tile that is not a target leaves the card in hand, so 4 cards are
			// still held.
			Assert.Equal(4, P1.deckController.GetHand().Count);
			Click(boulder);
			Game.Run(0.5f);
			Player.Drag(boulder.gameObject, Tile(12, 6));
			Game.Until(() => vex.GetCurrentHitPoints() < 20, "the boulder");
			// Vex drops from 20 to 17 whatever its defense.
			Assert.Equal(20 - 3, vex.GetCurrentHitPoints());
			Assert.Equal(0, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Gold));
			// Casting moves the card from hand to the graveyard: 4 in hand becomes 3, and the
			// graveyard holds 1.
			Assert.Equal(3, P1.deckController.GetHand().Count);
			Assert.Single(P1.deckController.Graveyard);
			EndTurn();
			// On P2's next turn a stunned Vex shows no tiles to move to.
			ClickTile(12, 6);
			Game.Run(0.3f);
			Assert.True(vex.HasCondition("Stunned"));
			Assert.Empty(CogMapController.showingHeroTiles);
			EndTurn();
			// The stun is gone by P1's next turn, and on P2's turn after that Vex can move again.
			Assert.False(vex.HasCondition("Stunned"));
			EndTurn();
			ClickTile(12, 6);
			Game.Run(0.3f);
			Assert.NotEmpty(CogMapController.showingHeroTiles);
		}

		[Fact]
		public void HealingSpellTargetsOnlyFriendsAndStopsAtFullHealth()
		{
			OpenWith(2, "briarwood_regrowth");
			// Units spawned on P2's turn are ready when P1's turn starts.
			EndTurn();
			CogUnitController treant = Spawn(P1, "briarwood_treant", 5, 6);
			Spawn(P2, "embercult_imp", 8, 6);
			treant.SetCurrentHitPoints(5);
			EndTurn();
			CogCombatCardBehavior regrowth = Card(P1, "briarwood_regrowth");
			Click(regrowth);
			// Regrowth targets the wounded treant and P1's hero, never the enemy imp.
			Assert.Contains(new Vector2(5, 6), Tiles<CogTargetUnitTile>());
			Assert.Contains(new Vector2(2, 6), Tiles<CogTargetUnitTile>());
			Assert.DoesNotContain(new Vector2(8, 6), Tiles<CogTargetUnitTile>());
			Game.Run(0.5f);
			Player.Drag(regrowth.gameObject, Tile(5, 6));
			Game.Run(1f);
			Assert.Equal(8, treant.GetCurrentHitPoints());
		}

		[Fact]
		public void PassivesTriggerAtTheirOwnersAssaultAndOnTranscend()
		{
			Open("Briarwood", 2);
			CogUnitController treant = Spawn(P1, "briarwood_treant", 5, 6);
			CogUnitController archer = Spawn(P1, "briarwood_archer", 5, 2);
			Spawn(P1, "briarwood_healing_totem", 4, 9);
			Spawn(P2, "embercult_flame_totem", 10, 2);
			treant.SetCurrentHitPoints(1);
			bool transcended = false;
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogHeroTranscended", d => transcended = true);
			Player.Key(KeyCode.R);
			EndTurn();
			// the flame totem burns P1's units for 1 less their defense; P1's regeneration waits for P1's turn
			Assert.Equal(1, treant.GetCurrentHitPoints());
			// The archer goes from 4 to 3, while the treant's defense takes the whole burn.
			Assert.Equal(4 - 1, archer.GetCurrentHitPoints());
			Assert.Equal(20, P1.hero.GetCurrentHitPoints());
			EndTurn();
			// regenerate 1, the healing totem 1, Nature's Blessing 3 as Sylva transcends
			Assert.True(transcended);
			Assert.Equal(1 + 1 + 1 + 3, treant.GetCurrentHitPoints());
			// The archer is back from 3 to 4 at P1's assault.
			Assert.Equal(4, archer.GetCurrentHitPoints());
		}

		[Fact]
		public void AuraWeakensUnitsNextToItsTotemUntilTheyLeaveOrItDies()
		{
			Open();
			EndTurn();
			CogUnitController totem = Spawn(P2, "embercult_flame_totem", 6, 6);
			CogUnitController axeman = Spawn(P1, "stonehold_axeman", 4, 6);
			CogUnitController rifleman = Spawn(P1, "stonehold_rifleman", 7, 6);
			CogUnitController imp = Spawn(P2, "embercult_imp", 6, 7);
			// Before moving, only the rifleman is next to the totem at (6,6), so it drops from 0
			// to -1; the imp is on the totem's side and is unaffected.
			Assert.Equal(1, Defense(axeman));
			Assert.Equal(0 - 1, Defense(rifleman));
			Assert.Equal(0, Defense(imp));
			EndTurn();
			// The axeman steps next to the totem and loses 1; the rifleman steps away to (8,5) and
			// gets its 0 back.
			MoveTo(axeman, 5, 6);
			MoveTo(rifleman, 8, 5);
			Assert.Equal(1 - 1, Defense(axeman));
			Assert.Equal(0, Defense(rifleman));
			totem.Die();
			Game.Run(0.5f);
			// Once the totem dies, the axeman gets its 1 back.
			Assert.Equal(1, Defense(axeman));
		}

		[Fact]
		public void ShoveKnocksTheAttackedSoldierBackOntoAGemItsOwnerCollectsNextTurn()
		{
			Open();
			EndTurn();
			CogUnitController axeman = Spawn(P1, "stonehold_axeman", 5, 6);
			CogUnitController imp = Spawn(P2, "embercult_imp", 6, 6);
			// The firecaller dies at (7,6), right behind the imp, and drops the gem the shove aims
			// at.
			Spawn(P2, "embercult_firecaller", 7, 6).Die();
			Game.Until(() => CogMapController.Instance.resourceTiles.Count == 1, "the dropped gem", 5f);
			EndTurn();
			ClickTile(5, 6);
			Game.Run(0.3f);
			ClickTile(6, 6);
			// The imp goes from 4 to 1 and is pushed from (6,6) onto the gem at (7,6), while the
			// axeman stays put.
			Game.Until(() => imp.GetCurrentHitPoints() < 4 && !imp.IsMoving(), "the shove");
			Game.Run(0.5f);
			Assert.Equal(4 - 3, imp.GetCurrentHitPoints());
			Assert.Equal(new Vector2(7, 6), imp.GetTile());
			Assert.Equal(new Vector2(5, 6), axeman.GetTile());
			Assert.Empty(CogMapController.Instance.resourceTiles);
			EndTurn();
			// The picked-up gem adds 1 to the 2 amethyst P2 would otherwise have.
			Assert.Equal(2 + 1, Phase.GetAmountOfAvailableResources(CogConstants.ResourceType.Amethyst));
		}

		[Fact]
		public void BrambleSnareLaysATrapThatHurtsAWalkerAndWithers()
		{
			Open("Briarwood", 2);
			EndTurn();
			Spawn(P1, "briarwood_treant", 5, 6);
			CogUnitController axeman = Spawn(P2, "stonehold_axeman", 9, 6);
			EndTurn();
			Cast(5, 6);
			// The trap may go on the empty (8,6) but not on the axeman's tile (9,6).
			Assert.Contains(new Vector2(8, 6), Tiles<CogTargeterTile>());
			Assert.DoesNotContain(new Vector2(9, 6), Tiles<CogTargeterTile>());
			ClickTile(7, 6);
			Game.Run(0.5f);
			Assert.Single(CogMapController.Instance.traps);
			// Laying the trap costs 1 action point.
			Assert.Equal(10 - 1, Phase.actionPoints);
			EndTurn();
			MoveTo(axeman, 7, 6);
			// Walking onto the trap at (7,6) takes the axeman from 6 to 4.
			Assert.Equal(6 - 2, axeman.GetCurrentHitPoints());
			EndTurn();
			// The trap is gone after one more end of turn.
			Assert.Empty(CogMapController.Instance.traps);
		}

		[Fact]
		public void StealthedUnitsCannotBeAttackedAndAreRevealedByAWalker()
		{
			Open("Briarwood", 2);
			EndTurn();
			CogUnitController archer = Spawn(P1, "briarwood_archer", 6, 6);
			CogUnitController axeman = Spawn(P2, "stonehold_axeman", 7, 6);
			Assert.True(archer.Stealthed());
			EndTurn();
			// Two ends of turn bring P2's turn, when the spawned axeman can act.
			EndTurn();
			ClickTile(7, 6);
			Game.Run(0.3f);
			// The stealthed archer next to the axeman is not offered as a target.
			Assert.DoesNotContain(new Vector2(6, 6), Tiles<CogAttackTile>());
			// Walking toward (5,6), past the hidden archer, reveals it, and the axeman ends on
			// (7,6) where it started.
			ClickTile(5, 6);
			Game.Until(() => !axeman.IsMoving(), "the axeman's walk", 5f);
			Game.Run(0.5f);
			Assert.Equal(new Vector2(7, 6), axeman.GetTile());
			Assert.False(archer.HasCondition("Stealthed"));
		}

		[Fact]
		public void FlyersJumpersAndTeleportersCrossAUnitThatBlocksWalkers()
		{
			Open();
			EndTurn();
			string[] movers = { "embercult_imp", "briarwood_archer", "embercult_firecaller", "stonehold_rifleman" };
			Vector2[] starts = { new Vector2(5, 2), new Vector2(9, 2), new Vector2(5, 10), new Vector2(9, 10) };
			List<CogUnitController> units = new List<CogUnitController>();
			for (int i = 0; i < movers.Length; i++)
			{
				units.Add(Spawn(P1, movers[i], (int)starts[i].x, (int)starts[i].y));
				// Each mover gets an enemy axeman on the next tile to the right, blocking the walk
				// to the tile two to the right.
				Spawn(P2, "stonehold_axeman", (int)starts[i].x + 1, (int)starts[i].y);
			}
			EndTurn();
			for (int i = 0; i < movers.Length; i++)
			{
				ClickTile((int)starts[i].x, (int)starts[i].y);
				Game.Run(0.3f);
				// The tile beyond the blocker is reachable for the first three movers only; the
				// rifleman is a walker.
				Assert.Equal(i < 3, Tiles<CogMoveTileUnit>().Contains(starts[i] + new Vector2(2, 0)));
			}
			for (int i = 0; i < 3; i++)
			{
				Vector2 to = starts[i] + new Vector2(2, 0);
				MoveTo(units[i], (int)to.x, (int)to.y);
				Assert.Equal(to, units[i].GetTile());
			}
			// Three moves take 3 of the 10 action points.
			Assert.Equal(10 - 3, Phase.actionPoints);
		}
	}
}
