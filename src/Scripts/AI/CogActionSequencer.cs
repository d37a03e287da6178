/*
 * Runs queued actions one at a time from Unity's Update: when the current action is missing or
 * finished, the next queued one is dequeued and played, so each action blocks those behind it.
 * Awake registers the singleton and creates the queue, so queuing works only after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogActionSequencer : CogMonoBehaviour {
  private static CogActionSequencer _instance;
  private CogAction _currentlyPlayingAction = null;
  private Queue<CogAction> _actions = null;

  //*****
  //***** PUBLIC INTERFACE
  //*****

  public static CogActionSequencer Instance {
    get {
      return _instance;
    }
  }

  public bool HasActions {
    get {
      // If we have anything running or anything queued, return true
      if(_currentlyPlayingAction != null || _actions.Count > 0) {
        return true;
      }
      return false;
    }
  }

  //*****
  //***** UNITY MESSAGES
  //*****

  protected override void Awake() {
    base.Awake();
    _instance = this;
    _actions = new Queue<CogAction>();
  }

  public void AddActionToQueue(CogAction action) {
    _actions.Enqueue(action);
  }

  protected override void Update() {
    if(_currentlyPlayingAction == null || _currentlyPlayingAction.Finished) {
      _currentlyPlayingAction = null;
      if(_actions.Count > 0) {
        _currentlyPlayingAction = _actions.Dequeue();
        _currentlyPlayingAction.Play();
      }
    }
  }

}
