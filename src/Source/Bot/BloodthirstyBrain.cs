/*
 * Drives a unit that chases and attacks enemies of the bot player each turn. GetNextThought stops
 * once the unit can neither move nor attack, then picks the best living, attackable enemy. It
 * attacks that enemy if it is in range, or else travels toward it. SortMostAttractive stores each
 * candidate's score in its FieldNode's Value and sorts on that, favoring close enemies, ones the
 * attacker can finish off, heroes and shrines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI 
{
	public class BloodthirstyBrain : UnitBrain {
		public BloodthirstyBrain(CogUnitController unit, int duration) : base(unit, duration) { }
		/// <summary>
		/// Never reports completion, so the brain keeps producing thoughts until its timeout or a
		/// null thought.
		/// </summary>
		public override bool IsComplete() { return false; }
		
		public override Thought GetNextThought() 
		{
			if( (Unit.GetAttribute(CogConstants.UnitAttribute.Move) <= 0) && (!Unit.CanAttackThisTurn()) )
			{
				DoneThisTurn = true;
				return null;
			}
			FieldNode victim = PickNextVictim();
			AddNote("Next Victim: " + victim);
			if(victim == null)
				return null;
			if(CanHit(Unit, victim.node.Unit))
			{
				// A target in range but with the attack already spent yields null rather than a
				// move.
				if(!Unit.CanAttackThisTurn()) 
					return null;
				return new AttackThought(this, victim.node.Unit);
			}
			else
			{
				return new TravelThought(this, victim.node.Position, Unit.UnitData.Range);
			}
		}
		
		private bool CanHit(CogUnitController source, CogUnitController target)
		{
			int d = AIUtil.GetDistanceBetween(source, target);
			int r = source.UnitData.Range;
			if(!target.CanBeAttacked)
				return false;
			// A target exactly at range distance counts as hittable.
			if(d <= r)
				return true;
			return false;
		}
		
		public FieldNode PickNextVictim()
		{
			List<CogUnitController> enemies = CogCombatController.Instance.GetEnemyUnitsOfPlayer(CogBot.Instance.GetBotPlayer());
			return PickNextVictim(Unit, enemies);
		}
		
		public static FieldNode PickNextVictim(CogUnitController attacker, List<CogUnitController> victims)
		{
			BotGrid grid = CogBot.Instance.Grid;
			List<FieldNode> fieldNodes = new List<FieldNode>();
			foreach(CogUnitController enemy in victims)
			{
				if(enemy.IsDead()) continue;
				if(!enemy.CanBeAttacked) continue;
				fieldNodes.Add(grid.Get(enemy.GetTile()));
			}
			if(fieldNodes.Count > 0) 
			{
				SortMostAttractive(attacker, ref fieldNodes);
				return fieldNodes[0];
			}
			return null;
		}
		
		public static void SortMostAttractive(CogUnitController attacker, ref List<FieldNode> nodes)
		{
			Vector2 source = attacker.GetTile();
			foreach(FieldNode node in nodes)
			{
				int dist = CogCombatUtil.DistanceBetweenTiles(source, node.node.Position);
				float max = Mathf.Sqrt(CogMapController.Instance.rows * CogMapController.Instance.rows + 
					CogMapController.Instance.columns * CogMapController.Instance.columns);
				
				// Closeness relative to the map diagonal, e.g. a 10x10 map gives max of about
				// 14.14, so dist 7 scores about 0.505.
				float score = (1.0f - (((float)dist) / max));
				CogUnitController combat = node.node.Unit;
				if(combat != null && combat.GetMaxHitPoints() > 0) score += GetUnitAttackTargetScore(attacker, node.node.Unit);
				node.Value = score;
			}
			nodes.Sort(new Comparison<FieldNode>((a,b) => 
			{ 
				// b before a sorts the highest score first.
				return b.Value.CompareTo(a.Value); 
			}));
		}
		
		public static float GetUnitAttackTargetScore(CogUnitController attacker, CogUnitController target)
		{
			float score = 0.2f;
			int dmg = attacker.GetAttribute(CogConstants.UnitAttribute.Damage) - target.GetAttribute(CogConstants.UnitAttribute.Defense);
			// Checks against attacker damage minus target defense, e.g. 8 damage against 3 defense
			// kills a target with 5 or fewer hit points.
			if(target.GetCurrentHitPoints() <= dmg) score += 0.5f; //Target Elimination is Cool
			if(target is CogHeroController) score += 0.15f; // But also more rewarding
			if(target is CogShrineController) score += 0.05f; // Very minorly rewarding
			return score;
		}
	}
}
