using UnityEngine;

/**
 * A general purpose implementation of a blocking action to simply block further actions
 * until a certain amount of time has passed.
 */
public class CogGenericBlockingAction : CogAction {
  private float _actionStartTime;

  //*****
  //***** PUBLIC INTERFACE
  //*****

  public virtual float ActionLength { get; set; }

  public virtual bool Finished
  {
    get
    {
      if(_actionStartTime + ActionLength <= Time.realtimeSinceStartup)
      {
        return true;
      }
      return false;
    }
  }

  //*****
  //***** IMPLEMENTATIONS
  //*****
  public virtual void Play() {
    _actionStartTime = Time.realtimeSinceStartup;
  }
}
