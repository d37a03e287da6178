/*
 * A unit brain that walks its unit to the nearest mine it can interact with, travelling until it
 * is within one tile, and then interacts with the mine. PickMine is static and is also called by
 * OpportunisticBrain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI 
{
	public class InteractMineBrain : UnitBrain {
		private const int THRESHOLD = 1; // distance required to interact
		public InteractMineBrain(CogUnitController unit, int duration) : base(unit, duration) { }
		public override bool IsComplete() {
			if(thought != null) return thought.Complete;
			return false;
		}
		
		public override Thought GetNextThought() {
			FieldNode node = this.PickMine();
			if(node == null) return null;
			CogMapTile tile = CogMapController.Instance.GetTile(node.node).GetComponent<CogMapTile>();
			float distance = AIUtil.GetDistanceTo(Unit, tile.CurrentTile);
			AddNote("\t\t"+Unit.UnitData.DisplayName+": is "+distance+" away from "+node.node.Position);
			// If the unit is in range but cannot activate a mine this turn, the brain marks itself
			// done and returns null instead of travelling.
			if(distance <= THRESHOLD){
				if(!Unit.CanActivateAMineThisTurn()){
					DoneThisTurn = true;
					return null;
				}
				return new InteractMineThought(this, (CogMineController)node.node.Unit);
			}
			return new TravelThought(this, tile.CurrentTile, THRESHOLD);
		}
		
		public FieldNode PickMine()
		{ return PickMine(Unit); }
		
		/// <summary>
		/// Only mines that InteractMineThought.CanInteract allows are considered; returns null when
		/// there are none, otherwise the mine nearest to OfficialTile.
		/// </summary>
		public static FieldNode PickMine(CogUnitController unit)
		{
			BotGrid grid = CogBot.Instance.Grid;
			List<FieldNode> fieldNodes = new List<FieldNode>();
			foreach(CogMineController mine in CogMapController.Instance.mines)
			{
				if(!InteractMineThought.CanInteract(unit, mine)) continue;
				fieldNodes.Add(grid.Get(mine.GetTile()));
			}
			if(fieldNodes.Count <= 0) return null;
			AIUtil.SortNearest(unit.OfficialTile, ref fieldNodes);
			return fieldNodes[0];
		}
	}
}
