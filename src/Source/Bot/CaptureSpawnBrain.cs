/*
 * A unit brain that sends its unit toward the nearest node the bot player can capture, one
 * TravelThought at a time; it is complete when its current thought is complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI 
{
	public class CaptureSpawnBrain : UnitBrain {
		
		private int remainingCaptures = int.MaxValue;
		
		public CaptureSpawnBrain(CogUnitController unit, int duration) : base(unit, duration) { }
		public override bool IsComplete() {
			if(thought != null) return thought.Complete;
			return false;
		}
		
		
		public override Thought GetNextThought() {
			FieldNode node = PickCapturableNode();
			AddNote("Next Captpturable Node: "+node);
			if(node == null) return null;
			CogMapTile tile = CogMapController.Instance.GetTile(node.node).GetComponent<CogMapTile>();
			return new TravelThought(this, tile.CurrentTile, 0);
		}
		
		/// <summary>
		/// Returns null when nothing is capturable, so GetNextDeed yields null; otherwise returns
		/// the node closest to the unit's official tile.
		/// </summary>
		public FieldNode PickCapturableNode()
		{
			BotGrid grid = CogBot.Instance.Grid;
			List<FieldNode> fieldNodes = grid.GetCapturableNodes(CogBot.Instance.GetBotPlayer());
			if(fieldNodes.Count <= 0) return null;
			AIUtil.SortNearest(Unit.OfficialTile, ref fieldNodes);
			return fieldNodes[0];
		}
	}
}
