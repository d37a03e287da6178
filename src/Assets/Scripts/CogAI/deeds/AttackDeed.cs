/*
 * Makes one unit attack a targetable through the combat controller and asks the sequencer for a
 * 1.55-second pause.
 */
namespace CogAI
{
    public class AttackDeed : Deed
    {
        private CogUnitController attacker;
        private ICogTargetable victim;

        public AttackDeed(CogUnitController attacker, ICogTargetable victim)
        {
            this.attacker = attacker;
            this.victim = victim;
        }

        public override float execute()
        {
            CogCombatController.Instance.Attack(attacker, victim);
            return 1.55f;
        }
    }
}
