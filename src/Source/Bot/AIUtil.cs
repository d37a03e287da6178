/*
 * Geometry and ranking helpers for the bot: they convert tile positions to map nodes, measure
 * distances between multi-tile units, and order candidates by distance or grid score. The sort
 * helpers write each element's distance onto it and then sort the caller's list in place, so both
 * the list and its elements change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CogAI {

	public class AIUtil {
		/// <summary>
		/// Sorts ascending by the distance that SortNearest stores just before sorting.
		/// </summary>
		private static Comparison<CogInteractionTile> compInter = new Comparison<CogInteractionTile>((a,b) => 
		{ 
			return a.DistanceFromSource - b.DistanceFromSource; 
		});
		/// <summary>
		/// Sorts ascending by Value; the difference is cast to int, so values less than one apart
		/// count as equal.
		/// </summary>
		private static Comparison<FieldNode> compNode = new Comparison<FieldNode>((a,b) => 
		{ 
			return (int)((a.Value - b.Value)); 
		});
		
		public static bool IsEdgeNode(Vector2 pos){
			if(pos.x == 0 || pos.y == 0) return true;
			if(pos.x == CogMapController.Instance.rows) return true;
			if(pos.y == CogMapController.Instance.columns) return true;
			return false;
		}
		public static List<CogMap.Node> GetNodesInRange(CogUnitController unit, int range)
		{ return GetNodesInRange(unit.GetOccupiedTiles(), range); }
		
		public static List<CogMap.Node> GetNodesInRange(List<Vector2> tiles, int range)
		{ return ToNodeList(CogCombatUtil.GetTilesInRange(tiles, range)); }
		
		public static List<CogMap.Node> GetNodesInRange(Vector2 tile, int range)
		{ return ToNodeList(CogCombatUtil.GetTilesInRange(tile, range)); }
		
		/// <summary>
		/// Positions with no small node are dropped, so the output can be shorter than the input.
		/// </summary>
		public static List<CogMap.Node> ToNodeList(List<Vector2> tiles)
		{
			List<CogMap.Node> list = new List<CogMap.Node>();
			foreach(Vector2 tilePosition in tiles)
			{
				CogMap.Node node = CogMapController.Instance.GetSmallNode(tilePosition);
				if(node != null) list.Add(node);
			}
			return list;
		}
		
		/// <summary>
		/// Returns the smallest distance from any tile the unit occupies, or int.MaxValue if the
		/// unit occupies none.
		/// </summary>
		public static int GetDistanceTo(CogUnitController unit, Vector2 two)
		{
			int min = int.MaxValue;
			foreach(Vector2 tile in unit.GetOccupiedTiles())
			{
				int m = CogCombatUtil.DistanceBetweenTiles(tile, two);
				if(min > m) min = m;
			}
			return min;
		}
		/// <summary>
		/// Returns the minimum distance over every pair of tiles occupied by A and B.
		/// </summary>
		public static int GetDistanceBetween(CogUnitController A, CogUnitController B)
		{
			int min = int.MaxValue;
			foreach(Vector2 tileA in A.GetOccupiedTiles())
			{
				int m = GetDistanceTo(B, tileA);
				if(min > m) min = m;
			}
			return min;
		}
		
		public static void SortNearest(CogInteractionTile source, ref List<CogInteractionTile> tiles)
		{
			foreach(CogInteractionTile tile in tiles)
			{ tile.DistanceFromSource = CogCombatUtil.DistanceBetweenTiles(source.currentTile, tile.currentTile); }
			tiles.Sort(compInter);
		}
		
		public static void SortNearest(Vector2 source, ref List<FieldNode> nodes)
		{
			foreach(FieldNode node in nodes)
			{ node.Value = CogCombatUtil.DistanceBetweenTiles(source, node.node.Position); }
			nodes.Sort(compNode);
		}
		
		/// <summary>
		/// Orders by descending grid score for this unit (b minus a), so index 0 is the best node.
		/// </summary>
		public static void SortBest(CogUnitController unit, ref List<CogMap.Node> nodes)
		{
			nodes.Sort(new Comparison<CogMap.Node>((a,b) => 
			{ 
				return CogBot.Instance.Grid.Get(b.Position).GetScore(unit) - CogBot.Instance.Grid.Get(a.Position).GetScore(unit); 
			} ));
		}
		
		/// <summary>
		/// A hero on a small node fits if any of the big nodes returned for that node fits.
		/// Otherwise a node fits when it is empty, or when its single unit has the same instance id
		/// as this unit.
		/// </summary>
		public static bool CanExistOn(CogUnitController unit, CogMap.Node node)
		{
			if(unit is CogHeroController && !node.big)
			{
				List<CogMap.Node> bn = CogMapController.Instance.GetBigNodes(node);
				foreach(CogMap.Node bnn in bn)
					if(CanExistOn(unit, bnn)) return true;
				return false;
			}
			List<CogUnitController> u = node.Units;
			if(u.Count == 0) return true;
			if(u.Count > 1) return false;
			if(u.Count == 1) foreach(CogUnitController un in u) return un.UnitInstanceId == unit.UnitInstanceId;
			return false;
		}
		
		/// <summary>
		/// Strict less-than keeps the first of equally near targets; an empty list gives null and a
		/// distance of int.MaxValue.
		/// </summary>
		public static ICogTargetable GetClosest(Vector2 source, List<ICogTargetable> targets, out int distance)
		{
			distance = int.MaxValue;
			ICogTargetable rationalChoice = null;
			foreach(ICogTargetable p in targets)
			{
				int n = CogCombatUtil.DistanceBetweenTiles(source, p.GetTile());
				if(n < distance)
				{
					distance = n;
					rationalChoice = p;
				}
			}
			return rationalChoice;
		}
	} }
