/*
 * Base MonoBehaviour for a unit's ability. It holds the configuration enums and fields, a cooldown
 * kept as a non-positive counter, an age measured against a duration, and a de-duplicated list of
 * ability functions. Awake subscribes to game notifications: assault start and reset tick the
 * cooldown toward zero on the owner's turn, each new turn ages the ability until a scheduled
 * CleanUp, and unit removal can destroy the ability when its source leaves. SetupAbility and
 * SetSource pass the unit and source to sibling components through SendMessage, and OnDestroy
 * drops the same four subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.ComponentModel;

public abstract class CogAbility : CogSortableMonoBehaviour
{
    #region Global Types

    public enum TargetableOwner
    {
        All,
        Friendly,
        Enemy,
    }

    public enum Targetables
    {
        None,
        Mines,
        Units,
        Heroes,
        Soldiers,
        Treefolk,
        Dwarf,
        Demon,
    }

    public enum AbilityType
    {
        Passive,
        Activated,
        Enhancement,
        Spell,
        Aura,
        NegativeEnhancement,
    };

    public enum TriggerTurn
    {
        AbilityDefault,
        Both,
        Friendly,
        Opponent,
    }

    public enum PreferredTargets
    {
    	None,
    	EnemyUnitsGreaterThanFourCost,
    	AlliedUnitsToHeal
    }

    /// <summary>
    /// Each Description string names a notification, except "None" entries. Some strings repeat,
    /// such as "cogUnitSpawned" for both OnUnitSpawned and OnThisUnitSpawned, so the Description
    /// alone cannot tell those triggers apart.
    /// </summary>
    public enum TriggerType
    {
        [Description("None")]
        AbilityDefault,
        [Description("None")]
        OnActivate,
        [Description("cogSingleTargetSelected")]
        OnSingleTargetSelected,
        [Description("cogAoeTargetSelected")]
        OnAoeTargetSelected,
        [Description("cogGlobalTargetSelected")]
        OnGlobalTargetSelected,
        [Description("None")]
        OnGiveDamage,
        [Description("None")]
        OnReceiveDamage,
        [Description("cogAfterUnitGiveAttack")]
        OnAfterUnitAttacks,
        [Description("cogAfterUnitReceiveAttack")]
        OnAfterUnitReceiveAttack,
        [Description("cogUnitSpawned")]
        OnUnitSpawned,
        [Description("cogAssaultStarted")]
        OnAssaultPhaseBegins,
        [Description("cogAbilitySetupFinished")]
        OnAbilitySetupFinished,
        [Description("cogBeforeAttack")]
        OnBeforeUnitAttacks,
        [Description("cogDrawPhaseStarted")]
        OnDrawPhaseStarted,
        [Description("cogBeforeDamage")]
        OnBeforeUnitDamaged,
        [Description("cogCardCreated")]
        OnCardCreated,
        [Description("cogUnitEnteredAura")]
        OnUnitEnteredAura,
        [Description("cogUnitDestroyed")]
        OnUnitDestroyed,
        [Description("cogMineBuilt")]
        OnMineBuilt,
        [Description("cogMineBecomesDamaged")]
        OnMineBecomesDamaged,
        [Description("cogMineUpgraded")]
        OnMineUpgraded,
        [Description("cogCardDrawn")]
        OnCardDrawn,
        [Description("cogDeckTargetSelected")]
        OnDeckTargetSelected,
        [Description("cogUnitSpawned")]
        OnThisUnitSpawned,
        [Description("cogUnitLeavingPlay")]
        OnThisUnitLeavingPlay,
        [Description("cogBeforeSpellDamage")]
        OnBeforeSpellDamage,
        [Description("cogSpellCast")]
        OnSpellCast,
        [Description("cogUnitDestroyed")]
        OnThisUnitDestroyed,
        [Description("cogAfterInitialDrawPhase")]
        OnAfterInitialDrawPhase,
        [Description("cogMinePhaseStarted")]
        OnMinePhaseStarted,
        [Description("cogBeforeAttackTilesBuilt")]
        OnBeforeAttackTilesBuilt,
        [Description("cogUnitEnteredLocation")]
        OnUnitEnteredLocation,
        [Description("cogUnitEnteringPlay")]
        OnUnitEnteredPlay,
        [Description("cogUnitConditionApplied")]
        OnUnitConditionApplied,

        [Description("cogUnitEnteredLocation")]
        OnThisUnitEnteredLocation,
        [Description("cogUnitDefendingAttack")]
        OnUnitDefendingAttack,
        [Description("cogAfterUnitDoesDamage")]
        AfterUnitDoesDamage,
        [Description("cogUnitSummoned")]
        OnUnitSummoned,

        [Description("cogUnitEnteringPlay")]
        OnThisUnitEntersPlay,
        [Description("cogBeforeDamage")]
        OnBeforeUnitGivesDamage,
        [Description("cogTutorialAcknowledged")]
        OnTutorialAcknowledged,
        [Description("cogUnitSelected")]
        OnThisUnitSelected,

        [Description("cogAfterUnitReceiveAttack")]
        OnAnyUnitReceievedDamage,
        [Description("cogMineConstructionStarted")]
        OnMineConstructionStarted,
        [Description("cogEnhancementEquipped")]
        OnThisUnitEquipEnhancement,
        [Description("cogActivatedAbilityUsed")]
        OnThisUnitActivateAbility,
        [Description("cogHeroResourcesCollected")]
        OnHeroResourcesCollected,
        [Description("cogCardViewed")]
        OnCardViewed,
        [Description("cogGameOver")]
        OnGameOver,
        [Description("cogUnitFinishedMove")]
        OnUnitFinishedMove,
        [Description("cogUnitFinishedMove")]
        OnThisUnitFinishedMove,
        [Description("cogHeroTranscend")]
        OnThisHeroTranscend,
        [Description("cogHeroTranscended")]
        OnHeroTranscendComplete,
        [Description("cogAfterUnitReceiveDamage")]
        OnAfterUnitReceiveDamage,
    }
    public enum AbilityFunctionAffectedType
    {
        AbilityDefault,
        Self,
        Targets,
        AllFriendlyUnits,
        AllEnemyUnits,
        AllUnits,
        AllFriendlyMines,
        AttackedTarget,
        FriendlyHero,
        Attacker,
        ClosestEnemyMine,
        SpawnedUnit,
        NextClosestEnemyUnit,
        InitialTarget,
        SecondaryTarget,
        Heroes,
        DestroyedUnit,
        EnemyHero,
        Sequence,
        SummonedUnit,
        SourceUnit,
        ClosestEnemyNormalMine,
        FriendlyHeroOrShrine,
        EnemyHeroOrShrine
    }
    /// <summary>
    /// Each Description lists the unit kinds it covers, separated by commas. AbilityDefault, Mines
    /// and All all carry "None", so they are not told apart by their Description.
    /// </summary>
    public enum AbilityFunctionAffectedUnitType
    {
        [Description("None")]
        AbilityDefault,
        [Description("Soldier,Hero")]
        SoldiersAndHeroes,
        [Description("Soldier")]
        Soldiers,
        [Description("Hero")]
        Heroes,
        [Description("Totem")]
        Totems,
        [Description("Soldier,Totem")]
        SoldiersAndTotems,
        [Description("Soldier,Hero,Totem")]
        SoldiersHeroesAndTotems,
        [Description("Shrine")]
        Shrines,
        [Description("Soldier,Hero,Shrine")]
        SoldiersHeroesAndShrines,
        [Description("None")]
        Mines,
        [Description("None")]
        All,
    }
    /// <summary>
    /// Each Description is the name of a function class that implements the effect. None and Debuff
    /// carry "None".
    /// </summary>
    public enum AbilityFunctionType
    {
        [Description("None")]
        None,
        [Description("CogHealAbilityFunction")]
        Heal,
        [Description("CogDamageAbilityFunction")]
        Damage,
        [Description("CogBuffAbilityFunction")]
        Buff,
        [Description("None")]
        Debuff,
        [Description("CogUpgradeMineFunction")]
        UpgradeMine,
        [Description("CogApplyWeaponAbilityFunction")]
        ApplyWeapon,
        [Description("CogApplyEffectAbilityFunction")]
        ApplyEffect,
        [Description("CogApplyAbilityAbilityFunction")]
        ApplyAbility,
        [Description("CogAttackIgnoresDefenseAbilityFunction")]
        AttackIgnoresDefense,
        [Description("CogMapShakeAbilityFunction")]
        ShakeMap,
        [Description("CogTileEffectAbilityFunction")]
        ApplyTileEffect,
        [Description("CogDamageMultiplierAbilityFunction")]
        DamageMultiplierAbility,
        [Description("CogApplyAnimationAbilityFunction")]
        ApplyAnimation,
        [Description("CogApplyKnockbackAbilityFunction")]
        ApplyKnockback,
        [Description("CogSecondAttackAbilityFunction")]
        SecondAttack,
        [Description("CogCardBuffAbilityFunction")]
        CardBuff,
    }
    
    public enum AmountType
    {
        SpecifiedAmount,
        DamageFromAttack,
        DamgeDoneAfterModifiers,
        PercentageOfTargetHealth,
        MultipleOfTargetCost
    }

    public enum AmountDistributionType
    {
        EachReceivesAmount,
        SharedPain,
        Split
    }

    #endregion

    #region Public Members

    public CogAbility.AbilityType type;
    public CogAbility.TriggerType triggerType;
    public CogAbility.TriggerTurn triggerTurn;
    public CogAbility.AbilityFunctionAffectedType affectedType;
    public CogAbility.AbilityFunctionAffectedUnitType affectedUnitType = AbilityFunctionAffectedUnitType.SoldiersAndHeroes;
    public CogAbility.PreferredTargets preferredTarget;

    public int cooldown = 1; // By default, it takes 1 full turn to recharge an ability.
    public int duration = -1; // How long does the ability functions last? -1 is forever.
    public bool PauseCooldownOnFire; // Pauses the cooldown once it has been set.
    public bool ResetCooldownOnTrigger; // If enabled, will set the cooldown when the ability is triggered.
    /// <summary>
    /// Set by SetCooldown when PauseCooldownOnFire is on; while true, ReduceCooldown does nothing.
    /// This class never sets it back to false.
    /// </summary>
    public bool CooldownPaused;
    public float teardownDelay; // Sometimes abilities, need to wait awhile before cleaning themselve sup.
    /// <summary>
    /// When true, DestroyWhenSourceISRemoved destroys this ability as soon as a removal
    /// notification names the ability source.
    /// </summary>
    public bool destroyIfAbilitySourceIsRemoved;

    #endregion

    #region Private Members

    private bool _maintained;
    private List<ICogTargetable> _affectedTargets = new List<ICogTargetable>();

    /// <summary>
    /// Backing store shared by AbilityData and SpellData. The value from the last setter wins, and
    /// the getter of the other type returns null.
    /// </summary>
    protected CogData _abilityData;
    /// <summary>
    /// Cooldown counter: 0 means ready, and a negative value holds the remaining recharge as a
    /// negative number. SetCooldown lowers it and ReduceCooldown raises it back to 0.
    /// </summary>
    protected int _currentState;
    protected CogUnitController _unit;

    /// <summary>
    /// Functions attached to this ability. When RemoveFunction empties the list, the ability
    /// schedules its own teardown.
    /// </summary>
    private List<CogAbilityFunction> _functions = new List<CogAbilityFunction>();
    /// <summary>
    /// Number of new-turn notifications counted by OnTurnStarted; it only advances when duration is
    /// not negative.
    /// </summary>
    private int _age;
    private CogUnitController _abilitySource;
    private bool _abilityEnabled = true;

    #endregion

    #region Public Properties

    public List<ICogTargetable> AffectedTargets
    {
        get
        {
            return this._affectedTargets;
        }
    }

    public bool AbilityEnabled
    {
        get
        {
            return _abilityEnabled;
        }
        set
        {
            _abilityEnabled = value;
        }
    }

    public CogAbilityData AbilityData
    {
        get
        {
            return _abilityData as CogAbilityData;
        }
        set
        {
            _abilityData = value;
        }
    }

    public CogSpellData SpellData
    {
        get
        {
            return _abilityData as CogSpellData;
        }
        set
        {
            _abilityData = value;
        }
    }

    public CogUnitController Unit
    {
        get
        {
            return this._unit;
        }
        set
        {
            this._unit = value;
        }
    }

    public CogUnitController AbilitySource
    {
        get
        {
            return _abilitySource;
        }
    }

    /// <summary>
    /// Converts the negative counter to a positive count. A _currentState of -2 reads as 2, and
    /// setting 3 stores -3.
    /// </summary>
    public int CurrentCooldown
    {
        get
        {
            return -1 * this._currentState;
        }
        set
        {
            this._currentState = -1 * value;
        }
    }

    public bool IsCooledDown()
    {
        return (this._currentState == 0);
    }

    /// <summary>
    /// True only when four checks pass: cooled down, the unit may activate this turn, the AP cost
    /// is affordable, and the hero resource cost is affordable, plus AbilityEnabled. If AbilityData
    /// is null, which includes when spell data is stored, both cost checks stay false and the
    /// ability is never active. Unit is read here, so it must already be set.
    /// </summary>
    public bool IsActive
    {
        get
        {
			bool apTestPassed = IsCooledDown() && Unit.CanActivateAbilityThisTurn;
			bool neutralCostTestPassed = false;
			bool heroTranscendTestPassed = false;
			
			if (AbilityData != null)
			{
				if (AbilityData.DeployCostAP > 0)
				{
					neutralCostTestPassed = CogGamePhaseController.Instance.actionPoints >= AbilityData.DeployCostAP;
				}
				else
				{
					neutralCostTestPassed = true;
				}
				
				// The hero resource cost is checked only when the source is a hero. For any other
				// source, a positive cost does not block activation.
				if (AbilityData.DeployCostHeroResources > 0 && _abilitySource is CogHeroController)
				{
					heroTranscendTestPassed = ((CogHeroController)_abilitySource).GetTotalResourceCount() >= AbilityData.DeployCostHeroResources;
				}
				else
				{
					heroTranscendTestPassed = true;
				}
			}
            return apTestPassed && neutralCostTestPassed && heroTranscendTestPassed && this.AbilityEnabled;
        }
    }

    public int Age
    {
        get
        {
            return this._age;
        }
        set
        {
            this._age = value;
        }
    }

    public bool Maintained
    {
        get
        {
            return this._maintained;
        }
        set
        {
            this._maintained = value;
        }
    }
    #endregion
    
    #region MonoBehaviour Methods

    protected override void Awake()
    {
        base.Awake();

        // Both assault started and assault reset count down the cooldown, so each one that arrives
        // on the owner's turn takes one step off.
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultStarted", new CogNotificationController.RespondingFunc(ReduceCooldown));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogAssaultReset", new CogNotificationController.RespondingFunc(ReduceCooldown));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNewTurnStarted", new CogNotificationController.RespondingFunc(OnTurnStarted));
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitRemovedFromPlay", new CogNotificationController.RespondingFunc(DestroyWhenSourceISRemoved));
    }

    #endregion

    #region Abilities Methods
    /// <summary>
    /// Call order matters. The parent is sent first, so functions already know their ability when
    /// SetupAbilityFunction gives them the unit. SendMessage reaches every component on this
    /// GameObject that has the named method.
    /// </summary>
    public void SetupAbility( CogUnitController unit )
    {
        this._unit = unit;

        // Set the parent
        this.gameObject.SendMessage("SetAbilityParent", this);
        this.gameObject.SendMessage("SetupAbilityFunction", unit);

        // Pooled assets are created only after all functions are set up.
        CogAssetController.Instance.CreatePooledAssetsForAbility(this.gameObject);
    }

    /// <summary>
    /// The source is stored even when it is null, but a null source only logs an error and is not
    /// passed on to components.
    /// </summary>
    public virtual void SetSource(CogUnitController source)
    {
        this._abilitySource = source;
        if ( source == null )
        {
            Debug.LogError("[ERROR] Null Source set on Ability: " + this);
            return;
        }
        // Send all abilities the source

        this.gameObject.SendMessage("SetAbilitySource", source);
    }

    /// <summary>
    /// Dispatches on preferredTarget to the matching predicate. None and any unhandled value return
    /// false.
    /// </summary>
    public bool IsPreferredTarget(CogUnitController target)
    {
		switch ( preferredTarget )
		{
			case PreferredTargets.None: return false;
			case PreferredTargets.EnemyUnitsGreaterThanFourCost:
				return EnemyUnitsGreaterThanFourCost(target);
			case PreferredTargets.AlliedUnitsToHeal:
				return AlliedUnit(target);
		}
        return false;
    }
	/// <summary>
	/// Only the total deploy cost is tested, not ownership. A cost of 5 passes and a cost of 4
	/// fails.
	/// </summary>
	private bool EnemyUnitsGreaterThanFourCost(CogUnitController target)
	{
		if (target.UnitData.TotalDeployCost > 4)
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// Compares player numbers between the owning unit and the target. A target with no controlling
    /// player is never counted as allied.
    /// </summary>
    private bool AlliedUnit(CogUnitController target)
    {
        if (target.ControllingPlayer != null && _unit.ControllingPlayer.number == target.ControllingPlayer.number)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fetches the tile type that matches the preference, an attack tile for the cost-based target
    /// or a target-unit tile for healing, and sets it up with the given location, targeter, units
    /// and distance.
    /// </summary>
    public GameObject GetPreferredTargetTile(Vector2 location, CogAbilityUnitTargeter targeter, CogUnitController unit, CogUnitController target, int distance)
    {
        CogInteractionTile tile;
        switch (preferredTarget)
        {
            case PreferredTargets.EnemyUnitsGreaterThanFourCost:
                tile = CogInteractionTile.FetchTile<CogAttackTile>(location);
                tile.SetupTile(location, targeter, unit, target, distance);
                break;
            case PreferredTargets.AlliedUnitsToHeal:
                tile = CogInteractionTile.FetchTile<CogTargetUnitTile>(location);
                tile.SetupTile(location, targeter, unit, target, distance);
                break;
            default:
                print("Preferred Target Issue");
                tile = null;
                break;
        }
        return tile.gameObject;
    }
    #endregion

    /// <summary>
    /// Subtracts from the current state rather than assigning it, so repeated calls stack. With
    /// cooldown 1, firing from 0 gives -1, and firing again before recharge gives -2.
    /// </summary>
    public void SetCooldown()
    {
        this._currentState -= cooldown;
        // Once paused, the counter stays where it is until CooldownPaused is cleared.
        if (PauseCooldownOnFire)
        {
            CooldownPaused = true;
        }
    }

    /// <summary>
    /// Counts down only while the owning unit's player is the active player and the cooldown is not
    /// paused. A unit with no unit reference never recharges.
    /// </summary>
    public void ReduceCooldown( Dictionary<string,object> notificationData )
    {
        if (_unit != null && CogGamePhaseController.Instance.activePlayer == this._unit.ControllingPlayer && !CooldownPaused)
        {
            // Clamps at zero so a ready ability never becomes positive.
            if(this._currentState < 0)
                this._currentState++;
        }
    }

    /// <summary>
    /// With ResetCooldownOnTrigger on, the cooldown starts when the ability is triggered. Because
    /// SetCooldown subtracts, a trigger while still cooling adds to the wait.
    /// </summary>
    public virtual void OnAbilityTriggered()
    {
        if ( ResetCooldownOnTrigger )
        {
            SetCooldown();
        }

        // A duration of 0 makes the ability single-use: it tears down after teardownDelay
        // following its first trigger. Invoke calls CleanUp by its name string, so renaming that
        // method breaks this call.
        if (duration == 0)
        {
            Invoke("CleanUp", this.teardownDelay);
        }
    }

    /// <summary>
    /// Runs on every new turn, not only the owner's. With duration 2, the first turn sets age 1,
    /// and the second sets age 2, which meets duration and schedules CleanUp.
    /// </summary>
    void OnTurnStarted( Dictionary<string,object> notificationData )
    {
        // A negative duration, -1 by default, means the ability never ages or expires by time.
        if (duration < 0)
        {
            return;
        }

        this._age += 1;

        if ( this._age >= duration )
        {
            Invoke("CleanUp", this.teardownDelay);
        }
    }

    #region Util Methods

    #region Triggers

    /// <summary>
    /// AbilityDefault counts the same as Both here. Only Opponent excludes the friendly side.
    /// </summary>
    public bool IsTriggeredByHeroes()
    {
        return (triggerTurn == TriggerTurn.AbilityDefault || triggerTurn == TriggerTurn.Both || triggerTurn == TriggerTurn.Friendly);
    }
    /// <summary>
    /// Mirror of IsTriggeredByHeroes: AbilityDefault and Both pass, and only Friendly excludes the
    /// opponent side.
    /// </summary>
    public bool IsTriggeredByUnits()
    {
        return (triggerTurn == TriggerTurn.AbilityDefault || triggerTurn == TriggerTurn.Both || triggerTurn == TriggerTurn.Opponent);
    }
    #endregion

    /// <summary>
    /// Adding a function that is already in the list does nothing, so a function appears at most
    /// once.
    /// </summary>
    public void AddFunction(CogAbilityFunction function)
    {
        if (!_functions.Contains(function)) _functions.Add(function);
    }

    /// <summary>
    /// A function that is not in the list is ignored and does not trigger teardown.
    /// </summary>
    public void RemoveFunction( CogAbilityFunction function )
    {
        if ( _functions.Contains(function) )
        {
            _functions.Remove(function);
            // Removing the last function schedules teardown after teardownDelay, so an ability
            // left with no functions cleans itself up.
            if ( this._functions.Count <= 0 )
            {
                Invoke("CleanUp", this.teardownDelay);
            }
        }
    }


    /// <summary>
    /// Empty in this class; being virtual, derived abilities can supply their own log entry.
    /// </summary>
    public virtual void AddMessageToCombatLog()
    {
    
    }
    
    /// <summary>
    /// Matches the notification's "unit" entry against the source using Equals. When the flag is
    /// set, it destroys the ability at once, without the teardown delay.
    /// </summary>
    private void DestroyWhenSourceISRemoved( Dictionary<string, object> notificationData )
    {
        if (destroyIfAbilitySourceIsRemoved && notificationData.ContainsKey("unit") && notificationData["unit"].Equals(_abilitySource))
        {
            CleanUp();
        }
    }

    #endregion

    public override string ToString()
    {
        return base.ToString();
    }

    /// <summary>
    /// Destroys the whole GameObject through CogUtil, so the ability functions on it go too. Invoke
    /// calls this by name from several places.
    /// </summary>
    public void CleanUp()
    {
        CogUtil.DestroyWithNotification(this.gameObject, true);
    }

    /// <summary>
    /// Removes the same four listeners added in Awake. New delegates built from the same instance
    /// and method compare equal, which lets these removals match the ones registered.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultStarted", new CogNotificationController.RespondingFunc(ReduceCooldown));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultReset", new CogNotificationController.RespondingFunc(ReduceCooldown));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNewTurnStarted", new CogNotificationController.RespondingFunc(OnTurnStarted));
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitRemovedFromPlay", new CogNotificationController.RespondingFunc(DestroyWhenSourceISRemoved));
    }

    /// <summary>
    /// Sort value comes from the owning unit, so abilities order with their units. An ability with
    /// no unit sorts as 0.
    /// </summary>
    public override int GetCompareValue()
    {
        return _unit != null ? _unit.GetCompareValue() : 0;
    }
}
