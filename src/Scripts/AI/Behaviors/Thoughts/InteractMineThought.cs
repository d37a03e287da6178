/*
 * Drives a unit to activate one mine: a deed is issued while CanInteract holds, and the thought
 * counts as complete as soon as it doesn't.
 */
namespace CogAI {
  public class InteractMineThought : Thought {
    private CogMineController mine;

    public InteractMineThought(UnitBrain brain, CogMineController mine) : base(brain) {
      this.mine = mine;
    }

    public override Deed GetNextDeed() {
      if (CanInteract(Unit, mine)) {
        return new InteractMineDeed(mine, brain.Unit);
      }
      return null;
    }

    public override bool IsComplete() {
      return !CanInteract(Unit, mine);
    }

    public static bool CanInteract(CogUnitController unit, CogMineController mine) {
      if (!unit.CanActivateAMineThisTurn()) {
        return false;
      }
      // A built mine on the unit's own side is excluded, while non-friendly mines and friendly
      // ones not yet built stay valid.
      if (CogUtil.IsFriendly(mine, unit) && mine.Built) {
        return false;
      }
      return true;
    }

    public override string GetDebugDescription() {
      return GetType().Name + "[" + mine + "]";
    }
  }
}
