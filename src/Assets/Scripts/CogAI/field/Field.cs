/*
 * Keeps a set of grid nodes keyed by Index that share one influence vector, added to each node's
 * Influence on entry and swapped out on every member when the vector changes. Map nodes are first
 * resolved to grid nodes by position.
 */
using System.Collections.Generic;
using UnityEngine;
using CogMap;

namespace CogAI
{
    public class Field
    {
        private Dictionary<int, FieldNode> nodes;
        private Vector2 _influcence;
        public List<FieldNode> Nodes
        {
            get
            {
                // Returns a copy, so callers can't change membership through it.
                return new List<FieldNode>(this.nodes.Values);
            }
        }

        public Vector2 Influcence
        {
            get
            {
                return _influcence;
            }
            set
            {
                foreach (FieldNode node in nodes.Values)
                {
                    // Swapping old for new keeps other contributions, e.g. Influence (1,0) with
                    // old (2,0) and new (0,3) becomes (-1,3).
                    node.Influence -= _influcence;
                    node.Influence += value;
                }
                _influcence = value;
            }
        }

        ~Field()
        {
            _influcence = Vector2.zero;
            this.nodes.Clear();
        }

        public bool IsEmpty()
        {
            return this.nodes.Count == 0;
        }

        public Field()
        {
            this.nodes = new Dictionary<int, FieldNode>();
        }

        public void Add(FieldNode node)
        {
            // A repeated Index returns early, so the shared influence is never added twice.
            if (nodes.ContainsKey(node.Index))
            {
                return;
            }
            node.Influence += Influcence;
            this.nodes.Add(node.Index, node);
        }

        public void Add(List<CogMap.Node> nodes)
        {
            foreach (CogMap.Node node in nodes)
            {
                this.Add(node);
            }
        }

        public void Add(CogMap.Node node)
        {
            // Membership then follows the grid node's Index, not the map node.
            FieldNode bNode = CogBot.Instance.Grid.Get(node.Position);
            Add(bNode);
        }
    }
}
