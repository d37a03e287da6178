/*
 * Has a unit interact with a mine, clears the unit's mine flag for this turn, and asks for a
 * two-second pause.
 */
namespace CogAI
{
    public class InteractMineDeed : Deed
    {
        private CogMineController mine;
        private CogUnitController unit;

        public InteractMineDeed(CogMineController mine, CogUnitController unit)
        {
            this.mine = mine;
            this.unit = unit;
        }

        public override float execute()
        {
            mine.Interact(unit);
            unit.CanActivateMineThisTurn = false;
            return 2.0f;
        }
    }
}
