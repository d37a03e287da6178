/*
 * Defines a base action that can be serialized and played with simple real-time timing. Play
 * stamps the start time, and Finished turns true once ActionLength seconds have passed since then.
 * Subclasses can change the length, the finished test and the two behaviour flags.
 */
using UnityEngine;

public class CogSerializableAction : CogSerializableObject, CogAction
{
    /// <summary>
    /// Unspecified is 0, so a default enum value maps to it.
    /// </summary>
    public enum CogActionType
    {
        Unspecified = 0,
        Attack,
        DealCard,
        Deploy,
        MineCollect,
        MineInteract,
        Move,
        SwitchPhase,
        UseCard,
        UseUnitAbility,
        APAction,
        Mulligan,
        SpendResource,
        ResetTurn,
        SetDeck,
        CollectHeroResources,
        ExtraCard
    }
    
    private string _actionType;
    private int _actionNumber;
    private float _actionStartTime;
    
    public CogSerializableAction()
    {
        _actionType = "unspecified";
    }
    
    public string ActionType
    {
        get { return _actionType; }
        set { _actionType = value; }
    }

    public int ActionNumber
    {
        get { return _actionNumber; }
        set { _actionNumber = value; }
    }

    public virtual float ActionLength
    {
        get { return 0.1f; }
    }
    
    public virtual bool Finished
    {
        get
        {
            // Before Play is called, the start time is 0, so Finished is already true once 0.1
            // seconds of real time have passed since startup.
            if (_actionStartTime + ActionLength <= Time.realtimeSinceStartup) { return true; }
            return false;
        }
    }
    
    public virtual void Play()
    {
        _actionStartTime = Time.realtimeSinceStartup;
    }

    public virtual bool IsPlayerInitiatedAction()
    {
        return false;
    }

    public virtual bool IgnoreStandardDelay()
    {
        return false;
    }

    public override string ToString ()
    {
        return base.ToString() + " ActionType: " + _actionType;
    }
}
