/*
 * Wraps one map node and holds the influence summed from all fields covering it; x drives scoring
 * and the overlay, and y is only displayed.
 */
namespace CogAI
{
    public class FieldNode
    {
        public CogMap.Node node;
        public float Value;
        public UnityEngine.Vector2 Influence;

        public FieldNode()
        {

        }

        public FieldNode(CogMap.Node node)
        {
            this.node = node;
        }

        public int Index
        {
            get
            {
                return node.GetIndex();
            }
        }

        /// <summary>
        /// The score for sending a unit here is the influence score minus the unit's distance to
        /// the node, while a hero that cannot exist on the node scores 0. For example, Influence.x
        /// 0.05 gives 50, and a distance of 4 leaves 46.
        /// </summary>
        public int GetScore(CogUnitController unit)
        {
            if (unit is CogHeroController)
            {
                if (!AIUtil.CanExistOn(unit, node))
                {
                    return 0;
                }
            }
            return GetScore() - AIUtil.GetDistanceTo(unit, node.Position);
        }

        public int GetScore()
        {
            // The cast truncates toward zero, so 0.0019 scores 1 and anything below 0.001 scores
            // 0.
            return (int)(Influence.x * 1000);
        }

        public void DrawNodeGizmo(bool significant = false)
        {
            float row = node.row;
            float col = node.col;

            CogMapspaceDrawable mapspace = CogMapController.Instance.mapspace;
            //Left bbottom
            UnityEngine.Vector3 v1 = mapspace.GridspaceToMapspace(new UnityEngine.Vector2(col - 0.5f, row - 0.5f));

            //Right Bottom
            UnityEngine.Vector3 v2 = mapspace.GridspaceToMapspace(new UnityEngine.Vector2(col + 0.5f, row - 0.5f));

            //Top Left
            UnityEngine.Vector3 v3 = mapspace.GridspaceToMapspace(new UnityEngine.Vector2(col - 0.5f, row + 0.5f));

            //Top Right
            UnityEngine.Vector3 v4 = mapspace.GridspaceToMapspace(new UnityEngine.Vector2(col + 0.5f, row + 0.5f));
        }
    }
}
