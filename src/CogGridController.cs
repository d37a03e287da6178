/*
 * Maps mouse and grid coordinates onto a fixed 13 by 15 grid of single-cell nodes and overlapping
 * 2 by 2 big nodes. Each frame, Update raycasts the mouse into the map and stores the picked node
 * as the hover node. Picking converts map space to gridspace through the assigned mapspace and
 * takes the single cell under the point. While hero tiles are shown, it may swap that cell for the
 * nearest big node that one of those tiles occupies. mapspace must be set before Update or any
 * conversion runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CogGridController : CogMonoBehaviour
{
    /////////////////////////////////////////////////////////////////////////////////////////
    // constants ////////////////////////////////////////////////////////////////////////////

	public readonly int rows = 13;
	public readonly int columns = 15;

    /////////////////////////////////////////////////////////////////////////////////////////
    // members //////////////////////////////////////////////////////////////////////////////

	public bool actionOnButtonUp = true;
	public bool actionOnButtonDown = false;

	/// <summary>
	/// Single cells and big nodes are kept in separate maps, each keyed by the node's own GetIndex
	/// value.
	/// </summary>
	private Dictionary<int, CogMap.Node> nodes;
	private Dictionary<int, CogMap.Node> bigNodes;

    public CogMapspaceDrawable mapspace;
	protected CogMap.Node hoverNode = null;
	
	public CogGridController() {
		nodes = new Dictionary<int,CogMap.Node>();
		bigNodes = new Dictionary<int, CogMap.Node>();
		for (short row = 0; row < rows; ++row) {
			for (short col = 0; col < columns; ++col) {
				// Every row/column pair gets a single node. A big node, built with the third
				// argument true and anchored at that pair, exists only where a further row and
				// column exist, giving 12 by 14 = 168 big nodes.
				CogMap.Node node = new CogMap.Node (row, col, false);
				nodes.Add (node.GetIndex (), node);
				if (row + 1 < rows && col + 1 < columns) {
					CogMap.Node bigNode = new CogMap.Node(row, col, true);
					bigNodes.Add(bigNode.GetIndex(), bigNode);
				}
			}
		}
	}

	// For each scaling cell, the relative coordinates of its constituent cells
	protected static readonly Vector2[] BIGNODE_CHILDREN = {new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0)};

    /////////////////////////////////////////////////////////////////////////////////////////
    // protected initializations ////////////////////////////////////////////////////////////

	protected virtual void InitializeTiles() { }

    /////////////////////////////////////////////////////////////////////////////////////////
    // misc /////////////////////////////////////////////////////////////////////////////////
	public CogMap.Node GetHoverNode() {
		return hoverNode;
	}
	
	protected CogMap.Node UpdateHoverNode() {
		// make sure nothing is obscuring the ray cast
        if (Physics.Raycast(tk2dCamera.inst.mainCamera.ScreenPointToRay(Input.mousePosition), tk2dCamera.inst.mainCamera.farClipPlane))
		{
			// Any hit from the tk2d camera's ray means something in front of the map has the
			// pointer, so there is no hover node.
			return null;
		}

		// throw the cast from the unity world, to the map world
        Ray rayFromMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit = new RaycastHit();
		// A ray that misses everything within 100000 units gives a null hover node.
		if (!Physics.Raycast(rayFromMouse, out hit, 100000))
		{
			return null;
		}
		return this.GetNode(hit.point);
	}

	public CogMap.Node GetNode(Vector3 mspace) {
		Vector2 gspace = mapspace.MapspaceToGridspace(mspace);

		// preference to lower right instead of upper left
		gspace.x += 0.5f;
		gspace.y += 0.5f;

		return GetNode(gspace);
	}

	public CogMap.Node GetNode(Vector2 gridspace) {
		CogMap.Node snode = GetSmallNode(gridspace);
		// Hero-tile handling applies only while hero tiles are shown, but direct matches are
		// looked up in the full showingTiles list.
		if (CogMapController.showingHeroTiles.Count > 0) {
			foreach (CogInteractionTile ihTile in CogMapController.showingTiles) {
				// Direct matches take priority - can only be occupied by movetileunits
				if (ihTile.GetNode() == snode && !(ihTile is CogMoveTileUnit)) {
					return snode;
				}
			}
			
			List<CogMap.Node> peers = new List<CogMap.Node>();
			
			List<CogMap.Node> bigNodes = GetBigNodes(snode);
			// This is null only when the cell lies outside the grid, so the null small node is
			// returned.
			if (bigNodes == null) {
				return snode;
			}
			// Peers are the big nodes covering this cell that hero tiles currently occupy.
			foreach (CogInteractionTile ihTile in CogMapController.showingHeroTiles) {
				CogMap.Node potential = ihTile.GetNode();
				if (bigNodes.Contains(potential)) {
					peers.Add (potential);
				}
			}
			CogMap.Node bigMatch = GetNearestBigNode(gridspace, peers);
			return bigMatch == null ? snode : bigMatch;
		}
		return snode;
	}

	public CogMap.Node GetSmallNode(Vector2 gridspace) {
		// Casting to short truncates, so gridspace (3.2, 2.9) picks column 3, row 2. Points
		// outside the grid yield null.
		int index = CogMap.Node.GetIndexForNode((short)gridspace.y, (short)gridspace.x);
		return GetSmallNode(index);
	}

	public CogMap.Node GetSmallNode(int index) {
		if (!nodes.ContainsKey(index)) {
			return null;
		}
		return nodes[index];
	}

	public CogMap.Node GetBigNode(Vector2 gridspace) {
		int index = CogMap.Node.GetIndexForNode((short)gridspace.y, (short)gridspace.x);

		if (!nodes.ContainsKey (index)) {
			return null;
		}
		return GetNearestBigNode(gridspace, GetBigNodes(nodes[index]));
	}

	public CogMap.Node GetNearestBigNode(Vector2 gridspace, List<CogMap.Node> peers) {
		if (peers.Count == 0) {
			return null;
		}
		float smallestDistance = float.MaxValue;
		CogMap.Node bestMatch = null;
		// This removes the 0.5 bias added in GetNode(Vector3) and compares against each big node's
		// centre. Example: gridspace (3.2, 2.9) gives (2.7, 2.4). Of the four big nodes around
		// column 3, row 2, the one anchored at row 2, column 2 has centre (2.5, 2.5) and is
		// closest at a squared distance of 0.05.
		Vector2 gs = new Vector2(gridspace.x - 0.5f, gridspace.y - 0.5f);
		foreach (CogMap.Node n in peers) {
			Vector2 mapped = new Vector2(n.col + 0.5f, n.row + 0.5f);
			float distance = (mapped - gs).SqrMagnitude();
			// A distance equal to the current best ends the search and keeps the earlier node, so
			// later peers are not examined.
			if (distance == smallestDistance) {
				return bestMatch;
			}
			if (distance < smallestDistance) {
				bestMatch = n;
				smallestDistance = distance;
			}
		}
		return bestMatch;
	}

	public List<CogMap.Node> GetBigNodes(CogMap.Node node) {
		if (node == null) {
			return null;
		}
		List<CogMap.Node> bigNodes = new List<CogMap.Node>();
		foreach (Vector2 child in BIGNODE_CHILDREN) {
			// Each offset pair is subtracted as (row, column). This finds the big nodes anchored
			// at the node itself and at the cells one row and/or one column before it. Anchors off
			// the grid are skipped, which leaves fewer than four at the edges.
			int index = CogMap.Node.GetIndexForNode((short)(node.row - child.x), (short)(node.col - child.y));
			if (this.bigNodes.ContainsKey(index)) {
				bigNodes.Add(this.bigNodes[index]);
			}
		}
		return bigNodes;
	}

    /////////////////////////////////////////////////////////////////////////////////////////
    // Unity methods ////////////////////////////////////////////////////////////////////////
    protected override void Update() {
		base.Update();
		
		CogMap.Node match = UpdateHoverNode();
		// The hover node is recomputed every frame, so GetHoverNode returns the last frame's pick
		// or null.
		hoverNode = match;
	}

    /////////////////////////////////////////////////////////////////////////////////////////
    // I M P O R T ////////////////////////////////////////////////////////////////////////

	public float GetWorldspaceNodeAngle(Vector2 gridspace) {
		// Both helpers only forward to the mapspace.
		return mapspace.GetWorldspaceNodeAngle(gridspace);
	}
	
	public Vector3 GridspaceToMapspace(Vector2 gridspace)
    {
		return mapspace.GridspaceToMapspace(gridspace);
	}
}
