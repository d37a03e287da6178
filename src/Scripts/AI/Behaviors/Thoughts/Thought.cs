/*
 * Base for a unit's goals: subclasses produce the next deed and judge completion, while the base
 * holds the brain, exposes its unit, and keeps a per-turn deed list that ToString appends under
 * the description for debugging.
 */
namespace CogAI {
  using System.Collections.Generic;
  using UnityEngine;

  public abstract class Thought {
    protected UnitBrain brain;
    public List<Deed> deedsThisTurn;

    public abstract Deed GetNextDeed();
    public abstract bool IsComplete();

    public CogUnitController Unit {
      get { return brain.Unit; }
    }

    public bool Complete {
      get { return IsComplete(); }
    }

    public Thought(UnitBrain brain) {
      this.brain = brain;
      deedsThisTurn = new List<Deed>();
    }

    public override string ToString() {
      var retVal = GetDebugDescription();
      foreach(var action in deedsThisTurn) {
        retVal += "\n      - " + action.ToString();
      }
      return retVal;
    }

    public virtual string GetDebugDescription() {
      return GetType().Name;
    }
  }
}
