/*
 * A unit brain that first looks each turn for an immediate action (ability, mine, attack or
 * spell). If none is found, it moves the unit toward the best-scoring reachable node, and falls
 * back to a mine or attack brain when no reachable node has influence. Exceptions act as control
 * flow: ThoughtFoundException carries a found thought out of nested attempts, and
 * DoneThisTurnException marks the turn finished. IsComplete is always false, so the brain can end
 * only by timeout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI 
{
	public class OpportunisticBrain : UnitBrain {
		public OpportunisticBrain(CogUnitController unit, int duration) : base(unit, duration){}
		public override bool IsComplete() { return false; }
		/// <summary>
		/// Throws DoneThisTurnException when no node is in range; otherwise logs the ranked list as
		/// a warning and returns the top-scoring node.
		/// </summary>
		public FieldNode GetBestNode(int range)
		{
			List<CogMap.Node> b = AIUtil.GetNodesInRange(Unit, range);
			if(b.Count == 0) throw new DoneThisTurnException();
			AIUtil.SortBest(Unit, ref b);
			string output = "";
			int n = 0;
			foreach(CogMap.Node jj in b)
			{ n++;
					FieldNode x = CogBot.Instance.Grid.Get(jj.Position);
					int y = x.GetScore(Unit);
					output += n+". {"+jj.col+","+jj.row+"} "+x.Influence.x+" || "+y+"\n";}
			Debug.LogWarning(output);
			return CogBot.Instance.Grid.Get(b[0].Position);
		}
		
		public override Thought GetNextThought() {
			Thought localOppurtunity = GetLocalOppurtunity(); // Get a thought for attacking,
			if(localOppurtunity != null)
			{ return localOppurtunity; }
			
			(CogBot.Instance as CogOpportunisticAI).AssignInfluence(Unit);
			try{
				if(!Unit.CanMoveThisTurn())
					throw new DoneThisTurnException();
				int range = Unit.MovesThisTurn;
				if(range == 0) throw new DoneThisTurnException();
				List<CogMap.Node> tilesInRange = AIUtil.GetNodesInRange(Unit, range);
				if(tilesInRange.Count == 0) throw new DoneThisTurnException();
				AIUtil.SortBest(Unit, ref tilesInRange);
				FieldNode best = GetBestNode(range);
				// If nothing within one turn's moves has influence, the search widens to twice the
				// range (3 moves checks 6 tiles out); if there is still none, a one-turn sub-brain
				// supplies the thought.
				if(best.Influence.x == 0f) best = GetBestNode(range * 2);
				if(best.Influence.x == 0f)
				{
					UnitBrain brain = GetBestBrain();
					if(brain == null) throw new DoneThisTurnException();
					return brain.GetNextThought();
				}
				return new TravelThought(this, best.node.Position, 0);
			}
			catch (DoneThisTurnException){ DoneThisTurn = true; }
			return null;
		}
		
		private UnitBrain GetBestBrain()
		{
			// Heroes fall back to mines and other units to attacking; both sub-brains last one
			// turn.
			if(unit is CogHeroController) 
				return new InteractMineBrain(unit, 1);
			return new BloodthirstyBrain(unit, 1);
		}
		
		/// <summary>
		/// Tries actions in turn-phase order, tagging each try with a hint so that only abilities
		/// and spells flagged for that phase are used. Any Attempt method that finds a thought
		/// throws ThoughtFoundException, and the catch turns it into the return value; reaching the
		/// end means nothing was found.
		/// </summary>
		private Thought GetLocalOppurtunity()
		{
			CogAbilityTargetFilter.AIOrderingHint order = CogAbilityTargetFilter.AIOrderingHint.BeforeMine;
			try{
				if(Unit.CanActivateAMineThisTurn()){
					AttemptActivateAbilityThought(CogAbilityTargetFilter.AIOrderingHint.BeforeMine);
					AttemptActivateMineThought();
				}
				else{
					order = CogAbilityTargetFilter.AIOrderingHint.AfterMine;
					AttemptActivateAbilityThought(order);
				}
				
				if(Unit.CanAttackThisTurn())
				{
					order = CogAbilityTargetFilter.AIOrderingHint.AfterMine;
					Thought a = GetAttackThought();
					if(a != null)
					{
						AttemptActivateAbilityThought(order);
						AttemptCastSpellThought(order);
					}
					// When the unit can attack, the search stops here whether or not a target was
					// found; a null attack makes the method return null without trying the later
					// phases.
					throw new ThoughtFoundException(a);
				}else{
					order = CogAbilityTargetFilter.AIOrderingHint.AfterAttack;
					AttemptActivateAbilityThought(order);
					AttemptCastSpellThought(order);
				}
				if(Unit.CanMoveThisTurn()){
					order = CogAbilityTargetFilter.AIOrderingHint.AfterAttack;
				}
				else{
					order = CogAbilityTargetFilter.AIOrderingHint.AfterMove;
				}
				AttemptActivateAbilityThought(order);
				
			}
			catch (ThoughtFoundException tfe){
				return tfe.thought;
			}
			return null;
		}
		private void AttemptActivateAbilityThought(CogAbilityTargetFilter.AIOrderingHint order)
		{
			if(!Unit.CanActivateAbilityThisTurn) return;
			CogActivatedAbility ability = Unit.GetActivatedAbility() as CogActivatedAbility;
			if(ability == null || !ability.IsActive) return;
			if(ability.GetPrimaryTargeter() == null)
			{
				Debug.LogWarning("[WARN] No Primary Target on: "+ability+". May need to change to Passive ability -dev");
				return;
			}
			// The hint flags form a bitmask, and the ability is used only if its primary targeter
			// has the bit for this phase.
			if((ability.GetPrimaryTargeter().AIOrderingHintFlags & ((int)order)) == 0) return;
			
			CogAbilityTargeter targeter = ability.GetPrimaryTargeter();
			targeter.SetupAsAbility(Unit, ability, true);
			List<ICogTargetable> targets = ability.GetPrimaryTargeter().GetAllTargets();
			if(targets.Count > 0)
			{
				if(targeter.AIHintList != null && targeter.AIHintList.Count > 0)
				{ CogAbilityTargetFilter.ApplyFilters(ref targets, ability.GetPrimaryTargeter().AIHintList, unit, null); }
				// The AI hint filters may remove every target, so the count is checked again; the
				// first remaining target's tile is used.
				if(targets.Count > 0)
					throw new ThoughtFoundException(new ActivateAbilityThought(this, ability, targets[0].GetTile()));
			}
		}
		
		private void AttemptCastSpellThought(CogAbilityTargetFilter.AIOrderingHint order)
		{
			// Any card offered for this phase ends the search as a spell deployment.
			CogCombatCardBehavior card = CogBot.Instance.GetNextCardSubject(order, true);
			if(card == null) return;
			throw new ThoughtFoundException(new DeploySpellThought(this, card as CogCombatCardSpell));
		}
		
		private void AttemptActivateMineThought()
		{
			FieldNode node = InteractMineBrain.PickMine(Unit);
			if(node != null)
			{
				CogMineController mine = ((CogMineController)node.node.Unit);
				if(AIUtil.GetDistanceBetween(mine, unit) <= 1) // Mine Interaction Range == 1 
				throw new ThoughtFoundException(new InteractMineThought(this, mine));
			}
		}
		
		/// <summary>
		/// Non-unit targets are discarded before the victim is chosen; returns null when
		/// PickNextVictim finds no victim.
		/// </summary>
		private Thought GetAttackThought()
		{
			List<ICogTargetable> newTargets = CogCombatUtil.GetUnitsInRangeOfUnit(
				Unit,
				Unit.UnitData.Range, CogCombatUtil.UnitListScope.Enemy, false, false, true, false).allowedUnits;
			List<CogUnitController> unitTargets = new List<CogUnitController>();
			foreach(ICogTargetable target in newTargets)
			{
				if(target is CogUnitController)
				{ 
					unitTargets.Add(target as CogUnitController);
				}
			}
			FieldNode best = BloodthirstyBrain.PickNextVictim(Unit, unitTargets);
			if(best != null)
				return new AttackThought(this, best.node.Unit);
			return null;
		}
	}
	
	/// <summary>
	/// Carries a chosen thought out of the nested attempt methods to the catch in
	/// GetLocalOppurtunity.
	/// </summary>
	public class ThoughtFoundException : Exception
	{
		public Thought thought;
		public ThoughtFoundException(Thought thought)
		{ this.thought = thought; }
	}
}
