/*
 * Drives one unit to attack a given target: each call offers an attack deed while the unit may
 * still attack this turn, and the goal ends once the target dies or attacking is no longer
 * allowed.
 */
namespace CogAI {
  using UnityEngine;

  public class AttackThought : Thought {
    private CogUnitController target;

    public AttackThought(UnitBrain brain, CogUnitController target) : base(brain) {
      this.target = target;
    }

    public override Deed GetNextDeed() {
      if (CanAttackThisTurn(Unit, target)) {
        return new AttackDeed(Unit, target);
      }
      return null;
    }

    public override bool IsComplete() {
      // Either condition ends the thought, so a living target still stops it once the unit can no
      // longer attack this turn.
      return target.IsDead() || !CanAttackThisTurn(Unit, target);
    }

    public static bool CanAttackThisTurn(CogUnitController unit, CogUnitController target) {
      return unit.CanAttackThisTurn();
    }

    public override string GetDebugDescription() {
      return GetType().Name + "[" + target + "]";
    }
  }
}
