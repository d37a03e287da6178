/*
 * Lazily built cache of FieldNode wrappers keyed by map node index. Get creates a node from the
 * map controller on first request and returns that same instance afterwards, so influence added by
 * any Field builds up on one shared node. Tile lookups turn column and row positions into that
 * index, and the capture helpers collect spawn tiles from the map. GetFieldNodes returns only the
 * nodes created so far, which is what the debug overlay draws.
 */
using CogMap;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI
{
    public class BotGrid
    {
        private Dictionary<int, FieldNode> nodes;

        public BotGrid()
        {
            nodes = new Dictionary<int, FieldNode>();
        }

        /// <summary>
        /// Drops every cached node, and with them any influence they held; later Gets build fresh
        /// nodes.
        /// </summary>
        public void Reset()
        {
            nodes.Clear();
        }

        public FieldNode Get(int index)
        {
            if (nodes.ContainsKey(index))
            {
                return nodes[index];
            }
            CogMap.Node mapNode = CogMapController.Instance.GetSmallNode(index);
            FieldNode bnode = new FieldNode(mapNode);
            nodes[index] = bnode;
            return bnode;
        }

        public FieldNode Get(Vector2 tile)
        {
            // Tiles are stored as x for column and y for row, while the index takes row first;
            // both are truncated to short.
            int index = CogMap.Node.GetIndexForNode((short)tile.y, (short)tile.x);
            return Get(index);
        }

        public List<FieldNode> GetCapturableNodes(CogCombatPlayerController player)
        {
            List<FieldNode> fnodes = new List<FieldNode>();

            foreach (CogSpawnTile tile in CogMapController.Instance.spawnPoints)
            {
                // Keeps capturable spawn tiles whose owner is not the given player.
                if (tile.capturable && tile.player != player)
                {
                    fnodes.Add(Get(tile.CurrentTile));
                }
            }
            return fnodes;
        }

        public List<FieldNode> GetAllCapturableNodes()
        {
            List<FieldNode> fnodes = new List<FieldNode>();

            foreach (CogSpawnTile tile in CogMapController.Instance.spawnPoints)
            {
                if (tile.capturable)
                {
                    fnodes.Add(Get(tile.CurrentTile));
                }
            }
            return fnodes;
        }

        public List<FieldNode> GetFieldNodes()
        {
            return new List<FieldNode>(nodes.Values);
        }

        private static int GetIndex(CogMapTile tile)
        {
            Vector2 pos = tile.CurrentTile;
            return Node.GetIndexForNode((short)pos.y, (short)pos.x);
        }
    }
}
