/*
 * Scores the map for a bot player by attaching influence fields to grid nodes, with only the x
 * component set, for capturable spawn nodes, resource tiles, mines and enemy units. Fields are
 * grouped in a dictionary keyed by the object they describe: a mine, an enemy unit or the bot
 * itself. AssignInfluence rebuilds the whole set for one unit, and a new turn clears it.
 * Deployment puts a unit on the empty spawn tile that lies closest to capturable nodes and
 * enemies.
 */
using CogMap;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI
{
    public class CogOpportunisticAI : CogBot
    {
        private const float PIVOT = 1;
        /// <summary>
        /// Each key maps to the fields added for it through Add, and a list never holds the same
        /// field twice.
        /// </summary>
        private Dictionary<Object, List<Field>> activeFields;

        protected override void Awake()
        {
            base.Awake();
            activeFields = new Dictionary<Object, List<Field>>();
        }

        protected override UnitBrain GetNewBrain(CogUnitController subject)
        {
            return new OpportunisticBrain(subject, 10);
        }

        public override void NewTurn()
        {
            base.NewTurn();
            // Influence from the previous turn is wiped so it cannot carry over.
            ClearInfluence();
        }

        public void ClearInfluence()
        {
            foreach (KeyValuePair<Object, List<Field>> pair in this.activeFields)
            {
                foreach (Field field in pair.Value)
                {
                    // Each field object is zeroed as well as dropped from the dictionary, so
                    // anything still holding a field sees no influence after clearing.
                    field.Influcence = Vector2.zero;
                }
            }
            this.activeFields.Clear();
        }

        public void AssignInfluence(CogUnitController unit)
        {
            // Clearing first stops the fields built for an earlier unit from stacking with this
            // unit's fields.
            ClearInfluence();
            AssignSpawnInfluence();
            AssignResourceInfluence();
            // Mine and combat fields are built only when this unit could act on them this turn.
            if (unit.CanActivateAMineThisTurn())
            {
                AssignMineInfluence();
            }
            if (unit.CanAttackThisTurn())
            {
                AssignCombatInfluence(unit);
            }
        }

        private void AssignMineInfluence()
        {
            Field emptyMine = new Field();
            foreach (CogMineController mine in CogMapController.Instance.mines)
            {
                Field field = new Field();
                Vector2 influenceValue;
                influenceValue = new Vector2();
                // The bot's own unbuilt mine scores 0.75 and its built mine scores 0. Any other
                // mine starts at 0.5 and gains 0.5 for being built and 0.5 for being upgraded, so
                // a built, upgraded enemy mine scores 1.5.
                if (GetBotPlayer() == mine.ControllingPlayer)
                {
                    if (!mine.Built) //Already Control
                    {
                        influenceValue.x = 0.75f;
                    }
                }
                else
                {
                    influenceValue.x = 0.5f;
                    if (mine.Built)
                    {
                        influenceValue.x += 0.5f;
                    }
                    if (mine.Upgraded)
                    {
                        influenceValue.x += 0.5f;
                    }
                }

                // Only unoccupied nodes within one tile of the mine join its field. Those on the
                // map edge also go into one shared field that gets -0.2 under the bot's key.
                List<CogMap.Node> nodes = AIUtil.GetNodesInRange(mine.GetTile(), 1);
                foreach (CogMap.Node node in nodes)
                {
                    if (node.Units.Count == 0)
                    {
                        field.Add(node);
                        if (AIUtil.IsEdgeNode(node.Position))
                        {
                            emptyMine.Add(node);
                        }
                    }
                }
                if (!field.IsEmpty())
                {
                    field.Influcence = influenceValue;
                    Add(mine, field);
                }
            }
            if (!emptyMine.IsEmpty())
            {
                emptyMine.Influcence = new Vector2(-0.2f, 0);
                Add(this, emptyMine);
            }
        }

        private void AssignSpawnInfluence()
        {
            BotGrid grid = CogBot.Instance.Grid;
            int all = grid.GetAllCapturableNodes().Count;
            List<FieldNode> capturable = grid.GetCapturableNodes(CogBot.Instance.GetBotPlayer());
            // With 4 capturable nodes out of 10, each capturable node gets 0.4 * 1.25 = 0.5. Every
            // node gets its own field, but all share that value.
            float percentage = capturable.Count / ((float)all);
            Vector2 influence = new Vector2(percentage * 1.25f, 0);
            foreach (FieldNode node in capturable)
            {
                Field field = new Field();
                field.Add(node);
                field.Influcence = influence;
                Add(this, field);
            }
        }

        private void AssignResourceInfluence()
        {
            BotGrid grid = CogBot.Instance.Grid;
            List<CogResourceTile> tiles = CogMapController.Instance.resourceTiles;
            // With no resource tiles, no resource fields are added.
            if (tiles == null || tiles.Count == 0) return;

            // Every resource tile gets the same flat 0.1.
            Vector2 influence = new Vector2(0.1f, 0);
            foreach (CogResourceTile tile in tiles)
            {
                Field field = new Field();
                field.Add(grid.Get(tile.CurrentTile));
                field.Influcence = influence;
                Add(this, field);
            }
        }

        private void AssignCombatInfluence(CogUnitController unit)
        {
            // The early return means this method does nothing for a unit that cannot attack, even
            // when it is called directly.
            if (!unit.CanAttackThisTurn()) return;

            List<CogUnitController> enemyUnits = CogCombatController.Instance.GetEnemyUnitsOfPlayer(CogBot.Instance.GetBotPlayer());
            foreach (CogUnitController enemy in enemyUnits)
            {
                Field field = new Field();
                // Free nodes within this unit's attack range of the enemy form the field. Its
                // value is the attack score for that pairing, so better targets pull harder.
                List<CogMap.Node> nodes = AIUtil.GetNodesInRange(enemy, unit.UnitData.Range);
                foreach (CogMap.Node node in nodes)
                {
                    if (node.Unit == null)
                    {
                        field.Add(node);
                    }
                }
                if (!field.IsEmpty())
                {
                    field.Influcence = new Vector2(BloodthirstyBrain.GetUnitAttackTargetScore(unit, enemy), 0);
                    Add(enemy, field);
                }
            }
        }

        /// <summary>
        /// The list for a key is created on the first Add for that key and stored only once a field
        /// is actually added to it.
        /// </summary>
        public void Add(Object obj, Field field)
        {
            List<Field> fields;
            if (this.activeFields.ContainsKey(obj))
            {
                fields = this.activeFields[obj];
            }
            else
            {
                fields = new List<Field>();
            }
            if (!fields.Contains(field))
            {
                fields.Add(field);
                this.activeFields[obj] = fields;
            }
        }

        public override Deed GetDeployUnitDeed(CogCombatCardUnit cardUnit)
        {
            List<CogSpawnTile> spawnTiles = CogGamePhaseController.Instance.activePlayer.GetEmptySpawnTiles();
            if (spawnTiles.Count > 0)
            {
                // Sorting by score in descending order puts the best tile at index 0.
                spawnTiles.Sort((a, b) => GetDeploymentScore(b) - GetDeploymentScore(a));
                return new DeployUnitDeed(CogGamePhaseController.Instance.activePlayer, cardUnit, spawnTiles[0].currentTile);
            }
            return null;
        }

        /// <summary>
        /// Scores are zero or negative. A tile 3 tiles from the nearest capturable node and 4 from
        /// the nearest enemy unit scores -3*2 - 4 = -10.
        /// </summary>
        private int GetDeploymentScore(CogSpawnTile spawnTile)
        {
            int score = 0;
            if (spawnTile.Unit != null)
            {
                return int.MinValue;
            }

            // This uses the grid of this instance, while the capturing player comes from the
            // shared CogBot.Instance.
            List<FieldNode> capturableNodes = this.Grid.GetCapturableNodes(CogBot.Instance.GetBotPlayer());
            if (capturableNodes.Count > 0)
            {
                AIUtil.SortNearest(spawnTile.CurrentTile, ref capturableNodes);
                score -= CogCombatUtil.DistanceBetweenTiles(spawnTile.CurrentTile, capturableNodes[0].node.Position) * 2;
            }

            List<ICogTargetable> enemies = new List<ICogTargetable>();
            foreach (CogUnitController u in GetBotPlayer().EnemeyUnitList)
            {
                enemies.Add(u);
            }

            int tileDistance;
            // With no enemy units the closest target is null, and no distance penalty applies.
            ICogTargetable location = AIUtil.GetClosest(spawnTile.CurrentTile, enemies, out tileDistance);
            if (location != null)
            {
                score -= tileDistance;
            }

            return score;
        }
    }
}
