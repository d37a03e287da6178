/*
 * Runs an activated ability through one or two targeting passes, pays its costs and then starts
 * its attached ability functions. Awake picks up the primary and secondary targeter components on
 * the same GameObject. It also subscribes to notifications that drop any pending two-step
 * targeting. OnSingleTargetSelected either builds the secondary targeter, remembering the first
 * pick in _initialTarget, or passes the pick to OnTargetSelected. OnTargetSelected pays any
 * neutral spell cost and calls UseAbility. UseAbility clears targeter tiles, spends AP and hero
 * resources, builds notification data when none is given, starts the target-triggered functions,
 * broadcasts "cogAbilityUsed" and resets the secondary state.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogActivatedAbility : CogAbility
{
    /// <summary>
    /// When true, UseAbility skips its call to AddSerializationMessage.
    /// </summary>
    public bool SkipSerialization;

    GameObject neutralCostMenuPrefab;
    /// <summary>
    /// Filled in Awake: a targeter flagged isSecondaryTargeter goes to _secondaryTargeter, any
    /// other goes here. If several of one kind exist, the last one returned by GetComponents is
    /// kept.
    /// </summary>
    private CogAbilityTargeter _primaryTargeter;
    private CogAbilityTargeter _secondaryTargeter;
    /// <summary>
    /// Set when the secondary targeter is built and cleared by ResetSecondaryTargeterFlags. While
    /// it is true, the next single pick goes to OnTargetSelected instead of rebuilding the
    /// secondary targeter.
    /// </summary>
    private bool _usedSecondary = false;
    /// <summary>
    /// The first pick of two-step targeting. UseAbility copies it into "initialTarget" and then
    /// clears it.
    /// </summary>
    private ICogTargetable _initialTarget;
    /// <summary>
    /// Within this class these tallies are only read and written through the properties below.
    /// </summary>
    private int _amethystSpentForNeutralCosts = 0;
    private int _emeraldSpentForNeutralCosts = 0;
    private int _goldSpentForNeutralCosts = 0;
    Vector2 tempTargetLocation;
    Dictionary<string, object> tempData;

    public int AmethystSpentForNeutralCosts
    {
        set
        {
            _amethystSpentForNeutralCosts = value;
        }
        get
        {
            return _amethystSpentForNeutralCosts;
        }
    }
    public int EmeraldSpentForNeutralCosts
    {
        set
        {    _emeraldSpentForNeutralCosts = value;
        }
        get
        {
            return _emeraldSpentForNeutralCosts;
        }
    }
    public int GoldSpentForNeutralCosts
    {
        set
        {
            _goldSpentForNeutralCosts = value;
        }
        get
        {
            return _goldSpentForNeutralCosts;
        }
    }

    public CogActivatedAbility()
        : base()
    {
        type = CogAbility.AbilityType.Activated;
    }

    protected override void Awake()
    {
        base.Awake();

        // When neither duration nor teardownDelay is set, teardownDelay is raised to just past the
        // longest function wait. For example, waits of 0.5 then 1.2 give 0.6, then 1.3.
        if (this.duration == 0 && this.teardownDelay == 0)
        {
            CogAbilityFunction[] functions = this.gameObject.GetComponents<CogAbilityFunction>();
            foreach (CogAbilityFunction f in functions)
            {
                if (f.wait > this.teardownDelay)
                {
                    this.teardownDelay = f.wait + 0.1f;
                }
            }
        }

        foreach ( CogAbilityTargeter targeter in this.gameObject.GetComponents<CogAbilityTargeter>())
        {
            if (targeter.isSecondaryTargeter)
            {
                _secondaryTargeter = targeter;
            }
            else
            {
                _primaryTargeter = targeter;
            }
        }
        // An empty-node touch or a card selection abandons pending two-step targeting. OnDestroy
        // removes these same two listeners.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEmptyNodeTouched", new CogNotificationController.RespondingFunc(ResetSecondaryTargeterFlags));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogCardSelected", new CogNotificationController.RespondingFunc(ResetSecondaryTargeterFlags));
    }

    public void OnSingleTargetSelected(Dictionary<string, object> notificationData)
    {
        CogAbilityTargeter targeter = GetSecondaryTargeter();
        // Only the first pick of an ability with a secondary targeter takes this branch. A second
        // pick, or any pick without a secondary targeter, goes to OnTargetSelected.
        if (targeter != null && !_usedSecondary)
        {
            CogAbilityTargeter primary = GetPrimaryTargeter();
            primary.RemoveAllTiles();// Secondary Targeting has commenced, build the new Targeter and clean up the old.
            _usedSecondary = true;
            CogNotificationController.Instance.SendNotification("cogSecondaryTargeterBuilt");
            // With useOriginalSourceForSecondary false, the picked target is cast to
            // CogUnitController, so the first pick must be a unit.
            CogUnitController source = targeter.useOriginalSourceForSecondary ? primary.sourceUnit : (CogUnitController)notificationData["target"];
            _initialTarget = (ICogTargetable)notificationData["target"];
            targeter.SetupAsAbility(source, this, true);
        }
        else
        {
            OnTargetSelected(notificationData);
        }
    }

    public virtual void OnTargetSelected(Dictionary<string, object> notificationData)
    {
        // The touched tile comes from "target" if present, otherwise from "location". With neither
        // key it stays Vector2.zero.
        Vector2 tileTouched = Vector2.zero;
        if (notificationData.ContainsKey("target"))
        {
            ICogTargetable target = (ICogTargetable)notificationData["target"];
            tileTouched = target.GetTile();
        }
        else if (notificationData.ContainsKey("location"))
        {
            tileTouched = (Vector2)notificationData["location"];
        }

        // A spell with a neutral deploy cost must pay it first. If SpendNeutralResources returns
        // false, an error is logged and the ability is not used.
        if (SpellData != null && SpellData.DeployCostNeutral > 0)
        {
            if ( CogCombatUtil.SpendNeutralResources(SpellData.DeployCostNeutral, this._unit, this, null))
            {
                // Two-tile use needs all three: secondary targeting started, a secondary targeter,
                // and a remembered first pick. Otherwise the touched tile is used alone.
                if (!_usedSecondary || _secondaryTargeter == null || _initialTarget == null)
                {
                    UseAbility(tileTouched, notificationData);
                }
                else
                {
                    UseAbility(_initialTarget.GetTile(), tileTouched, notificationData);
                }
            }
            else
            {
                Debug.LogError("[MG] Not enough resources");
            }
            
        }
        else if (!_usedSecondary || _secondaryTargeter == null || _initialTarget == null)
        {
            UseAbility(tileTouched, notificationData);
        }
        else // Secondary Targeting Complete, use the spell.
        {
            UseAbility(_initialTarget.GetTile(), tileTouched, notificationData);
        }
    }


    private void SendCancelledNotification()
    {
        // Send a message for this event.
        CogNotificationController.Instance.SendNotification( "cogAbilityCanceled" );
    }

    /// <summary>
    /// Calls CleanUp on whichever targeters exist, secondary first.
    /// </summary>
    public void ClearTargetTiles()
    {
        if (_secondaryTargeter != null)
        {
            _secondaryTargeter.CleanUp();
        }
        if (_primaryTargeter != null)
        {
            _primaryTargeter.CleanUp();
        }
    }

    /// <summary>
    /// Clears tiles and broadcasts "cogAbilityCanceled" but leaves _usedSecondary and
    /// _initialTarget as they are.
    /// </summary>
    public virtual void Cancel()
    {
        ClearTargetTiles();
        SendCancelledNotification();
    }

    /// <summary>
    /// The shorter overloads fill a missing secondary location with CogConstants.NoLocationVector
    /// and missing data with null. All of them end in the four-argument version.
    /// </summary>
    public virtual void UseAbility(Vector2 targetLocation)
    {
        UseAbility(targetLocation, CogConstants.NoLocationVector);
    }

    public virtual void UseAbility(Vector2 targetLocation, Vector2 secondaryTargetLocation)
    {
        UseAbility(targetLocation, secondaryTargetLocation, null);
    }

    public virtual void UseAbility(Vector2 location, Dictionary<string, object> notificationData)
    {
        UseAbility(location, CogConstants.NoLocationVector, notificationData);
    }

    public virtual void UseAbility(Vector2 targetLocation, Vector2 secondaryTargetLocation, Dictionary<string, object> notificationData)
    {
        ClearTargetTiles();

        if (AbilityData != null)
        {
            if (AbilityData.DeployCostAP > 0)
            {
                // AP is spent one unit per call, so a DeployCostAP of 3 calls UseAp three times.
                for (int i = 0; i < AbilityData.DeployCostAP; i++ )
                {
                    CogGamePhaseController.Instance.UseAp();
                }
            }
            // Hero resources are charged only when the ability's source is a CogHeroController.
            if (AbilityData.DeployCostHeroResources > 0 && AbilitySource is CogHeroController)
            {
                ((CogHeroController)AbilitySource).UseResources(AbilityData.DeployCostHeroResources);
            }
        }

        // Without caller data, as from the Vector2-only overloads, the data is rebuilt from the
        // targeters. The primary targeter must then exist.
        if (notificationData == null)
        {
            notificationData = new Dictionary<string, object>();
            CogAbilityTargeter targeter = this.GetPrimaryTargeter();
            CogAbilityTargeter secondaryTargeter = GetSecondaryTargeter();
            // Two-target mode needs both a secondary targeter and a real secondary location.
            bool targetingTwo = secondaryTargeter != null && secondaryTargetLocation != CogConstants.NoLocationVector;
            List<ICogTargetable> targets = targeter.GetTargets(targetLocation, this._unit);
            // In two-target mode "targets" and "target" come from the secondary pick below. They
            // are left out here because Dictionary.Add throws on a repeated key.
            if (!targetingTwo)
            {
                notificationData.Add( "targets", targets );
            }
            foreach (ICogTargetable target in targets)
            {
                // The first target on exactly targetLocation becomes "initialTarget", and also
                // "target" in single mode.
                if ( target.GetTile() == targetLocation)
                {
                    if (!targetingTwo)
                    {
                        notificationData.Add("target", target);
                    }
                    notificationData.Add("initialTarget", target);
                    break;
                }
            }

            // During playback, the primary targeter's PopulateTargets result replaces the data
            // built so far.
            if ( CogGamePhaseController.Instance.InPlayback )
            {
                Dictionary<string, object> tempData = targeter.PopulateTargets( _unit, notificationData);
                notificationData = tempData;
            }

            if (targetingTwo)
            {
                // Setup the secondary targeter.
                List<ICogTargetable> targetsTouched = CogCombatUtil.GetUnitsInRange(targetLocation, 0, true, false);
                if (targetsTouched.Count > 0)
                {
                    CogUnitController source = (CogUnitController)targetsTouched[0];
                    secondaryTargeter.SetupAsAbility(source, this, false);
                    notificationData.Add("source", source);

                    List<ICogTargetable> secondaryTargets = secondaryTargeter.GetTargets(secondaryTargetLocation, source);

                    // Only the secondary target on the exact secondary tile is used, and "targets"
                    // becomes a one-element list of it.
                    foreach (ICogTargetable target in secondaryTargets)
                    {
                        if (target.GetTile() == secondaryTargetLocation)
                        {
                            notificationData.Add("target", target);
                            notificationData.Add("secondaryTarget", target);
                            List<ICogTargetable> targs = new List<ICogTargetable>();
                            targs.Add(target);
                            notificationData.Add("targets", targs);
                            break;
                        }
                    }
                }
                else
                {
                    Debug.LogError("[ERROR] Could not find primary target in secondary. "+gameObject + " this:"+this);
                }
            }
        }

        // A first pick remembered by OnSingleTargetSelected overrides any "initialTarget" found
        // above. It is cleared so a later call cannot reuse it.
        if (_initialTarget != null)
        {
            notificationData["initialTarget"] = _initialTarget;
            _initialTarget = null;// clear it for subsequent calls.
        }

        CogAbilityFunction[] allFunctions = this.gameObject.GetComponents<CogAbilityFunction>();
        foreach (CogAbilityFunction function in allFunctions)
        {
            // Only functions triggered by a target selection start here. Functions with other
            // trigger types are left alone.
            if (function.triggerType == CogAbility.TriggerType.OnSingleTargetSelected
                || function.triggerType == CogAbility.TriggerType.OnAoeTargetSelected
                || function.triggerType == CogAbility.TriggerType.OnDeckTargetSelected
                || function.triggerType == CogAbility.TriggerType.OnGlobalTargetSelected)
            {
                function.StartAbilityFunction(notificationData);
            }
        }
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ability", this);
        CogNotificationController.Instance.SendNotification("cogAbilityUsed", data);
        if (!SkipSerialization)
        {
            AddSerializationMessage(targetLocation, secondaryTargetLocation);
        }
        // Resetting here lets the next activation begin again with the primary targeter.
        ResetSecondaryTargeterFlags(null);
    }

    /// <summary>
    /// Unlike Cancel, this only resets the secondary state. It neither cleans tiles nor sends a
    /// notification.
    /// </summary>
    public void CancelAbility()
    {
        ResetSecondaryTargeterFlags(null);
    }

    #region Targeter Methods
    private void ResetSecondaryTargeterFlags(Dictionary<string, object> notificationData)
    {
        _usedSecondary = false;
        _initialTarget = null;
    }

    public CogAbilityTargeter GetPrimaryTargeter()
    {
        return _primaryTargeter;
    }

    public CogAbilityTargeter GetSecondaryTargeter()
    {
        return _secondaryTargeter;
    }

    #endregion
    /// <summary>
    /// Removes the listeners with the same notification names and responder method that Awake
    /// registered.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogEmptyNodeTouched", new CogNotificationController.RespondingFunc(ResetSecondaryTargeterFlags));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogCardSelected", new CogNotificationController.RespondingFunc(ResetSecondaryTargeterFlags));
    }

    /// <summary>
    /// Empty hook called at the end of UseAbility unless SkipSerialization is set. Subclasses can
    /// override it to record the used locations.
    /// </summary>
    protected virtual void AddSerializationMessage(Vector2 targetLocation, Vector2 secondaryTargetLocation)
    {
    }
}
