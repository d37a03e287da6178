/*
 * Moves a unit toward a target tile; the sequencer's delay is the duration that MoveToTile
 * reports.
 */
namespace CogAI
{
    public class MoveUnitDeed : Deed
    {
        private CogUnitController subject;
        private UnityEngine.Vector2 target;
        private int distance;

        public MoveUnitDeed(CogUnitController subject, UnityEngine.Vector2 target, int distance)
        {
            this.subject = subject;
            this.target = target;
            this.distance = distance;
        }

        public override float execute()
        {
            // aStarIsh runs from the unit's current tile with its Move attribute before MoveToTile
            // is asked to travel the stored distance.
            subject.MoveBehavior.aStarIsh(subject.GetTile(), subject.GetAttribute(CogConstants.UnitAttribute.Move));
            float duration = subject.MoveToTile(target, distance);
            return duration;
        }

        /// <summary>
        /// Reads the unit's tile at call time and computes a fresh distance; the local variable
        /// hides the stored distance field.
        /// </summary>
        public override string ToString()
        {
            UnityEngine.Vector2 start = subject.GetTile();
            int distance = CogCombatUtil.DistanceBetweenTiles(start, target);
            return base.ToString() + "[Moving " + subject.UnitData.DisplayName + " from " + start + " --> " + target + "(" + distance + ")]";
        }
    }
}
