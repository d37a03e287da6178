/*
 * Control field tied to one unit that holds an attack Field, which RefreshFields rebuilds.
 */
using CogMap;

namespace CogAI
{
    public class UnitControlField : ControlField
    {
        private CogUnitController unit;
        private Field attack;

        public UnitControlField(CogUnitController unit)
        {
            this.unit = unit;
            RefreshFields();
        }

        /// <summary>
        /// When added as a component, the unit is taken from a CogUnitController on the same
        /// GameObject.
        /// </summary>
        protected override void Awake()
        {
            unit = this.GetComponent<CogUnitController>();
            RefreshFields();
        }

        public void RefreshFields()
        {
            // Each refresh replaces the attack Field with a new, empty one.
            attack = new Field();
            int range = unit.GetAttribute(CogConstants.UnitAttribute.Range);
            System.Collections.Generic.List<Node> nodes = AIUtil.GetNodesInRange(unit, range);
        }

        public void OnDrawGizmos()
        {
        }
    }
}
