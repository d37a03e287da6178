/*
 * Represents one map grid cell by row and column, holding at most one unit of its own. A big node
 * instead gathers the distinct units found on the cells that
 * CogMapController.GetHeroPositionsForPosition returns for its Position. Position maps column to x
 * and row to y, and GetIndexForNode packs both into one integer key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CogMap
{
	public class Node
	{
		public short col;

		public short row;

		public bool big;

		private CogUnitController _unit;

		public Node(short row, short col, bool big)
		{
			this.col = col;
			this.row = row;
			this.big = big;
		}

		public CogUnitController Unit
		{
			get
			{
				return this._unit;
			}
			set
			{
				this._unit = value;
			}
		}

		/// <summary>
		/// For a big node the node's own Unit is not read directly, only the units on the listed
		/// cells. A duplicate check is needed because one unit can occupy several of those cells.
		/// </summary>
		public List<CogUnitController> Units
		{
			get
			{
				List<CogUnitController> list = new List<CogUnitController>();
				if (this.big)
				{
					List<Vector2> heroPositionsForPosition = CogMapController.GetHeroPositionsForPosition(this.Position);
					foreach (Vector2 nodePos in heroPositionsForPosition)
					{
						Node node = CogMapController.Instance.GetNode(nodePos);
						if (node != null && node.Unit != null && !list.Contains(node.Unit))
						{
							list.Add(node.Unit);
						}
					}
				}
				else if (this.Unit != null)
				{
					list.Add(this.Unit);
				}
				return list;
			}
		}

		public Vector2 Position
		{
			get
			{
				return new Vector2((float)this.col, (float)this.row);
			}
		}

		public int GetIndex()
		{
			return CogMap.Node.GetIndexForNode(this.row, this.col);
		}

		public static int GetIndexForNode(short row, short col)
		{
			// Example: row 5, col 12 gives 5 + 12000 = 12005. Keys stay distinct only while row
			// lies between 0 and 999; row 1000, col 0 gives the same key as row 0, col 1.
			return row + (int)col * 1000;
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"{",
				this.row,
				",",
				this.col,
				" (",
				this.big,
				")} "
			});
		}
	}
}
