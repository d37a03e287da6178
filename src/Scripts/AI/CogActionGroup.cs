/*
 * Bundles actions to play together: Play starts every added action at once, and the group is
 * finished only when all of them report finished, so a sequencer waits for the slowest one.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogActionGroup : CogAction {
  private bool _started = false;
  private List<CogAction> _actions = new List<CogAction>();

  public void AddAction(CogAction action) {
    if(_started) {
      Debug.LogError("Attempted to add actions to a group that already started");
    }
    _actions.Add(action);
  }

  public void Play() {
    foreach (CogAction action in _actions) {
      action.Play();
    }
  }

  public bool Finished {
    get {
      foreach (CogAction action in _actions) {
        if (!action.Finished) {
          return false;
        }
      }
      return true;
    }
  }
}
