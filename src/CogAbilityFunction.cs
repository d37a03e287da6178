/*
 * Runs one step of a card ability. When a unit is attached, it registers with the notification
 * controller under the name its trigger type describes. Each incoming notification is checked
 * against the turn and the unit involved, then the targets its affected type describes are
 * gathered, and the overridable DoEffect is called on each one. SetAbilityParent fills in
 * inherited trigger settings and joins the parent ability. That matters because
 * SetupAbilityFunction picks its listener from triggerType and StartAbilityFunction reads
 * ParentAbility. Every target an effect lands on goes into the parent's shared AffectedTargets
 * list, which the NextClosestEnemyUnit case reads later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CogNetwork;
using CoreDataService = CogNetwork.CoreDataService;

public class CogAbilityFunction : CogSortableMonoBehaviour {
	[HideInInspector]
	public AudioClip audioClip;
	/// <summary>
	/// Resources path loaded by RefreshAudio; an empty string or the literal "None" means this
	/// function has no sound.
	/// </summary>
	public string audioPath;
	/// <summary>
	/// Copied onto the AudioSource only when RefreshAudio creates it, so changing this afterwards
	/// does not affect an existing source.
	/// </summary>
	public bool loopSoundEffect;
	protected CogAbility _parentAbility;
	
	/// <summary>
	/// This and the next three settings may hold AbilityDefault, in which case SetTriggers replaces
	/// them with the parent ability's value.
	/// </summary>
	public CogAbility.TriggerType triggerType;
	public CogAbility.TriggerTurn triggerTurn;
	public CogAbility.AbilityFunctionAffectedType affectedType;
	public CogAbility.AbilityFunctionAffectedUnitType affectedUnitType;
	/// <summary>
	/// Delay in seconds before the effect runs; exactly 0 runs it within the triggering call, and
	/// any other value defers it through a coroutine.
	/// </summary>
	public float wait = 0;
	/// <summary>
	/// Set through the Unit property; handlers compare notification entries such as "attacker",
	/// "target" and "unit" against this reference.
	/// </summary>
	protected CogUnitController unit;
	/// <summary>
	/// Index into the notification's "targetSequence" list for the Sequence affected type; an index
	/// at or past the list's end yields no target.
	/// </summary>
	public int PositionInSequence;
	/// <summary>
	/// Created only when RefreshAudio loads a clip; while null, a successful effect plays no sound.
	/// </summary>
	private AudioSource _soundEffect;
	/// <summary>
	/// Cached from unit.OwningPlayer when Unit is set; the hero-or-shrine target cases read it
	/// instead of the unit's controlling player.
	/// </summary>
	protected CogCombatPlayerController _owningPlayer;
    /// <summary>
    /// Applied after the type-based narrowing in getAffectedUnits, and also by RunFiltersOnTargets.
    /// </summary>
    public List<CogAbilityTargetFilter.CogFilter> FilterList = new List<CogAbilityTargetFilter.CogFilter>();
    //if this is false it will not count when a card triggers as having done an affect.
    public bool CountsAsAbilityTrigger = true;

	//so that effects with sound know what to play
	public float soundEffectVolume = 1f;
	public CogAbility ParentAbility{
		get{
			return _parentAbility;
		}
		set{
			_parentAbility = value;
		}
	}

	/// <summary>
	/// Write-only; besides storing the unit it caches the owning player. Assigning null only logs,
	/// leaving any previously cached owning player in place.
	/// </summary>
	public CogUnitController Unit{
		set{
			unit = value;
			
			if(unit != null){
				_owningPlayer = unit.OwningPlayer;
			}else{
				Debug.LogWarning("[WARN] Assigning Null Unit to AbilityFunction");
			}
		}
	}
	
	/// <summary>
	/// Set only by SetAbilitySource; IsCorrectTurn compares its controlling player with the active
	/// player, and while it is null the turn check always passes.
	/// </summary>
	private CogUnitController abilitySource;
	public CogUnitController AbilitySource{
		get{
			return abilitySource;
		}
	}
	
	/// <summary>
	/// Each call that finds a clip adds another AudioSource component to this GameObject and points
	/// _soundEffect at the newest one.
	/// </summary>
	public void RefreshAudio(){
		if(!string.IsNullOrEmpty(audioPath) && audioPath != "None"){
			AudioClip clip = Resources.Load(audioPath, typeof(AudioClip)) as AudioClip;
			
			if(clip != null){
				this._soundEffect = this.gameObject.AddComponent("AudioSource") as AudioSource;
				this._soundEffect.loop = loopSoundEffect;
				this._soundEffect.volume = soundEffectVolume;
				// Disabled so the clip plays only when doFunctionOnAffectedUnits hands it to
				// CogSoundController after an effect succeeds.
				this._soundEffect.playOnAwake = false;
				this._soundEffect.clip = clip;
			}
		}
	}
	
	protected override void Awake(){
	    // Audio is prepared before the base Awake runs.
	    RefreshAudio();
	    base.Awake();
	}
	
	/// <summary>
	/// Empty in the base class; overrides supply any cleanup.
	/// </summary>
	public virtual void ClearEffects(){
		
	}
	
    /// <summary>
    /// Does the effect.
    /// </summary>
    /// <param name="target">the targeted unit to effect. If null then the Function is responsible for determining who to call it on.</param>
	/// <param name="notificationData">any notification data that was associated with this effect, allows for targeting of items that generate a notification.</param>
	/// <returns>true if the effect could be succcessfully applied.</returns>
	public virtual bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData){
	    // The base returns false, so without an override no target counts as affected, no sound
	    // plays and the parent ability is never told it triggered.
	    return false;
	}
		
	public string[] TextureAtlasPaths{
		get{
			return GetTextureAtlasPaths();
		}
	}
	/// <summary>
	/// TextureAtlasPaths forwards here; the base reports null, meaning no atlases.
	/// </summary>
	public virtual string[] GetTextureAtlasPaths(){
		return null;
	}

    public CoreDataService.KeyAndRevision[] CardIds
    {
	    get
	    {
	        return GetCardIds();
	    }
	}
    /// <summary>
    /// CardIds forwards here; the base reports null, meaning no extra cards.
    /// </summary>
    public virtual CoreDataService.KeyAndRevision[] GetCardIds() {
        return null;
    }
    /// <summary>
    /// This is used to tell the game how much of various assets are needed to play this 
    /// function card so that the assets can be loaded BEFORE needing to use the value.
    /// </summary>
    /// <returns>sum of the number of assets of this type that are needed by this ability.</returns>
	public virtual int RegisterRequiredAssets()
	{
	    return 0;  // no assets
	}

    /// <summary>
    /// This is used to pre-create extra objects needed by ability functions when the game starts.
    /// This helps prevent a jerky 'FPS' effect on some devices doing these object creates in animations.
    /// </summary>
    /// <returns>sum of the 2x number of assets loaded cards are using.</returns>
    public virtual int CreateRequiredPooledAssets()
    {

        return 0;  // no assets
    }


    /// <summary>
    /// Registers the notification listeners that trigger this ability function.
    /// </summary>
    /// <param name="unit">the unit on which this ability function acts.</param>
	public virtual void SetupAbilityFunction(CogUnitController unit){	
	    // Assigned through the property so the owning player is cached as well.
	    Unit = unit;
		bool callOnAfterSetup = false;
		// The enum's description string is used as the notification name; "None" skips trigger
		// registration, but the new-turn listener below is still added.
		string triggerTypeDescription = CogUtil.GetDescription (triggerType);		
		
		if (triggerTypeDescription != "None") {
			// The case decides which handler screens each notification before the effect starts.
			switch(triggerType){
				case CogAbility.TriggerType.OnAfterUnitAttacks:
				case CogAbility.TriggerType.OnBeforeUnitAttacks:
				case CogAbility.TriggerType.OnBeforeUnitGivesDamage:
				case CogAbility.TriggerType.AfterUnitDoesDamage:
	            	// These four triggers fire only when the notification's "attacker" is this
	            	// unit.
	            	CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, triggerTypeDescription, OnAfterOrBeforeUnitAttacks);
	            	break;
				
				case CogAbility.TriggerType.OnAfterUnitReceiveAttack:
				case CogAbility.TriggerType.OnBeforeUnitDamaged:
				case CogAbility.TriggerType.OnUnitDefendingAttack:
				case CogAbility.TriggerType.OnAfterUnitReceiveDamage:
	            	// These four triggers fire only when the notification's "target" is this unit.
	            	CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, triggerTypeDescription, OnAfterOrBeforeUnitDamaged);
	            	break;
				case CogAbility.TriggerType.OnAbilitySetupFinished:
				    // No listener is registered; instead the function fires once, right after
				    // setup, through the turn check.
				    callOnAfterSetup = true;
					break;
				case CogAbility.TriggerType.OnUnitEnteredAura:
			    	CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, triggerTypeDescription, OnUnitEnteredAura);
			    	break;
				//we want the ability function to decide which of these hte triggers work for it
				case CogAbility.TriggerType.OnGlobalTargetSelected:
				case CogAbility.TriggerType.OnSingleTargetSelected:
				case CogAbility.TriggerType.OnDeckTargetSelected:
				case CogAbility.TriggerType.OnAoeTargetSelected:
					break;
				case CogAbility.TriggerType.OnThisUnitSpawned:
                case CogAbility.TriggerType.OnThisUnitLeavingPlay:
                case CogAbility.TriggerType.OnThisUnitDestroyed:
                case CogAbility.TriggerType.OnThisUnitEnteredLocation:
                case CogAbility.TriggerType.OnThisUnitEntersPlay:
				case CogAbility.TriggerType.OnThisUnitSelected:
				case CogAbility.TriggerType.OnThisUnitEquipEnhancement:
				case CogAbility.TriggerType.OnThisUnitActivateAbility:
                case CogAbility.TriggerType.OnThisUnitFinishedMove:
				case CogAbility.TriggerType.OnThisHeroTranscend:
					// These triggers fire only when the notification's "unit" entry is this
					// function's own unit.
					CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, triggerTypeDescription, OnThisDoAbilityFunction);
					break;
				//Standard Cases, after collection has happened.
				default:
			    	// Any other trigger reacts to every notification of that name, gated only by
			    	// the turn check.
			    	CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, triggerTypeDescription, OnDoAbilityFunction);
			    	break;
			}
		}
		
		if(callOnAfterSetup){
			// Runs with null notification data, so only affected types that do not read the
			// notification, such as Self or the hero cases, find targets here.
			OnDoAbilityFunction(null);
		}
		// Registered for every trigger type, including "None".
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNewTurnStarted", OnTurnStarted);
	}
	
	/// <summary>
	/// For each of the four settings, AbilityDefault is replaced by the parent ability's value.
	/// Example: triggerTurn AbilityDefault with a parent set to Friendly becomes Friendly. If the
	/// parent also holds AbilityDefault, a warning is logged and the value stays unresolved.
	/// ParentAbility must already be set.
	/// </summary>
	private void SetTriggers(){
        // The card id is used only to label the warnings below.
        string cardId = ParentAbility.AbilityData != null ? ParentAbility.AbilityData.CardID : "undefined";	    
	    
	    if(triggerType == CogAbility.TriggerType.AbilityDefault) {
	        triggerType = ParentAbility.triggerType;
	        if (triggerType == CogAbility.TriggerType.AbilityDefault) {
	            Debug.LogWarning("TriggerType is AbilityDefault. No Default has been set for ability " + cardId);
	        }
	    }
	    if (triggerTurn == CogAbility.TriggerTurn.AbilityDefault) {
	        triggerTurn = ParentAbility.triggerTurn;
	        if (triggerTurn == CogAbility.TriggerTurn.AbilityDefault) {
	            Debug.LogWarning("triggerTurn is AbilityDefault. No Default has been set for ability " + cardId);
	        }
	    }
	    if (affectedType == CogAbility.AbilityFunctionAffectedType.AbilityDefault) {
	        affectedType = ParentAbility.affectedType;
	        if (affectedType == CogAbility.AbilityFunctionAffectedType.AbilityDefault) {
	            Debug.LogWarning("affectedType is AbilityDefault. No Default has been set for ability " + cardId);
	        }
	    }
	    if (affectedUnitType == CogAbility.AbilityFunctionAffectedUnitType.AbilityDefault) {
	        affectedUnitType = ParentAbility.affectedUnitType;
	        if (affectedUnitType == CogAbility.AbilityFunctionAffectedUnitType.AbilityDefault) {
	            Debug.LogWarning("affectedUnitType is AbilityDefault. No Default has been set for ability " + cardId);
	        }
	    }
	}
	
	public void SetAbilitySource(CogUnitController source){
	    abilitySource = source;
    }

    public void SetAbilityParent(CogAbility parentAbility){
        // The parent is stored before SetTriggers, because SetTriggers reads it, and before the
        // function is added to the parent's list.
        ParentAbility = parentAbility;
        
        SetTriggers();

	    ParentAbility.AddFunction(this);
	}
	
	void OnThisDoAbilityFunction(Dictionary<string, object> notificationData){
		// The key is checked before indexing, and the cast entry is compared by reference with
		// this unit.
		if (notificationData.ContainsKey("unit") && (CogUnitController) notificationData["unit"] == unit) {
			OnDoAbilityFunction(notificationData);	
		}
	}
	
	/// <summary>
	/// Shared path for triggers that need no unit match: only the turn is checked before the effect
	/// starts.
	/// </summary>
	void OnDoAbilityFunction(Dictionary<string, object> notificationData){
		//if it is my opponents turn, and I am only supposed to activate on my turn, return
		if(!IsCorrectTurn()){
			return;
		}

		StartAbilityFunction(notificationData);
	}

	void OnAfterOrBeforeUnitAttacks(Dictionary<string, object> notificationData){
		
		// i think this logic is confusing so here it is:
		if(	(notificationData == null) ||
			!IsCorrectTurn() ||
			!notificationData.ContainsKey("attacker") ||
			notificationData["attacker"] == null ||
			!notificationData["attacker"].Equals(unit) ){
			return;
		}
		
		StartAbilityFunction(notificationData);
	}
	
	void OnAfterOrBeforeUnitDamaged(Dictionary<string, object> notificationData){
		// "target" is indexed directly, so notifications routed here must carry that key and a
		// non-null value.
		if(notificationData == null || !IsCorrectTurn() || !notificationData["target"].Equals(unit)){
			return;
		}
		StartAbilityFunction(notificationData);
	}

	void OnUnitEnteredAura(Dictionary<string, object> notificationData){
		
		if(!IsCorrectTurn()){
			return;
		}
		
		//if this was the aura unit and this is its aura, trigger accordingly
		if(notificationData == null || notificationData["aura"] == null || 
			(CogAbility) notificationData["aura"] != _parentAbility){
			return;
		}

		//it was me and my aura.
		StartAbilityFunction(notificationData);
	}

	/// <summary>
	/// Example: with triggerTurn Friendly while the opponent is active, this returns false. With
	/// Opponent during the source's own turn, it also returns false. Every other trigger-turn
	/// value, and any null abilitySource, passes.
	/// </summary>
	bool IsCorrectTurn(){
		CogCombatPlayerController activePlayer = CogGamePhaseController.Instance.activePlayer;
		//if it is my opponents turn, and I am only supposed to activate on my turn, return
		if(triggerTurn == CogAbility.TriggerTurn.Friendly && abilitySource != null && activePlayer != abilitySource.ControllingPlayer){
			return false;
		}
		
		//if it is my turn, and I am only supposed to activate on my oppnents turn, return
		if(triggerTurn == CogAbility.TriggerTurn.Opponent && abilitySource != null && activePlayer == abilitySource.ControllingPlayer){
			return false;
		}
		
		return true;
	}
	
	
	public void StartAbilityFunction(Dictionary<string, object> notificationData){
        
        // A disabled ability, or one still cooling down, is skipped with a warning, before any
        // targets are gathered.
        if (ParentAbility.AbilityEnabled == false || ParentAbility.IsCooledDown() == false) {
			Debug.LogWarning("Parent Abilty is not ready. Enabled: " + ParentAbility.AbilityEnabled + " IsCooledDown: " + ParentAbility.IsCooledDown() + " Ignore. " + this + ", " + this.gameObject);
			return;
		}
		
		//if it is my opponents turn, and I am only supposed to activate on my turn, return
		if(!IsCorrectTurn()){
			Debug.LogWarning("Not Correct Turn. Ignoring " + this + ", " + this.gameObject);
			return;
		}

		// NextClosestEnemyUnit targets are gathered late, when the effect actually runs. That way
		// they reflect AffectedTargets at that moment, after any delay or earlier effects.
		List<ICogTargetable> affectedUnitList = affectedType != CogAbility.AbilityFunctionAffectedType.NextClosestEnemyUnit ? getAffectedUnits(notificationData) : null;
		if(wait==0){
			// For NextClosestEnemyUnit the list is null here, so ?? gathers it now.
			doFunctionOnAffectedUnits(affectedUnitList ?? getAffectedUnits(notificationData), notificationData);
		}else{
			StartCoroutine(ScheduleFunction(affectedUnitList, notificationData));		
		}
	}

	/// <summary>
	/// Runs as a coroutine on this MonoBehaviour, so Unity stops it if this object is destroyed or
	/// deactivated before the wait ends.
	/// </summary>
	IEnumerator ScheduleFunction(List<ICogTargetable> affectedUnitList, Dictionary<string, object> notificationData){
		yield return new WaitForSeconds(wait);
		if (affectedUnitList == null) {
			affectedUnitList = getAffectedUnits(notificationData);
		}
		doFunctionOnAffectedUnits(affectedUnitList, notificationData);
	}
	
	public virtual void doFunctionOnAffectedUnits(List<ICogTargetable> affectedUnitList, Dictionary<string, object> notificationData){
		string cardId;
		
		if(ParentAbility != null && ParentAbility.AbilityData != null){
			cardId = ParentAbility.AbilityData.CardID;
		}else{
			cardId = "Unspecified";
		}
		
		// An empty list does nothing: no log message, no sound and no ability trigger.
		if(affectedUnitList.Count > 0){
			// List.Sort uses the elements' default comparer, so every target type here must be
			// comparable.
			affectedUnitList.Sort ();

			bool didPlaySound = false;
			//do effect on each target, this could be nothing
			foreach (ICogTargetable target in affectedUnitList) {
                // The combat-log entry depends only on WillRunOnTarget, not on whether the effect
                // succeeds; the base version returns false, so it logs nothing.
                if (WillRunOnTarget(target, notificationData)) {
                    if (ParentAbility != null) {
                        ParentAbility.AddMessageToCombatLog();
                    } else {
                        // Without a parent ability, a trap tile on the same GameObject logs
                        // instead, and the target is cast to a unit for it.
                        CogTrapTile trapTile = gameObject.GetComponent<CogTrapTile>();
                        if (trapTile != null) {
                            trapTile.AddMessageToCombatLog((CogUnitController) target);
                        } else {
                            Debug.Log("No Parent Ability or TrapTile on: " + this + ". Message will not appear in Combat Log.  This could happen on Conditions that use AbilityFunctions.");
                        }
                    }
                }

				// A successful effect marks the call as having landed. It also records the target
				// once in the parent's AffectedTargets, because the Contains check prevents
				// duplicates.
				if(DoEffect(target, notificationData)){
					didPlaySound =true;
                    //if we havent already added the unit, add it to those affected by the parent ability
                    if(ParentAbility != null){    
					    if(!ParentAbility.AffectedTargets.Contains(target)){
						    ParentAbility.AffectedTargets.Add(target);
					    }
                    }
				}
			}
			
			// The sound and the trigger notification happen at most once per call, however many
			// targets succeed.
			if(didPlaySound){
				
				if(_soundEffect != null){
					CogSoundController.PlaySound( _soundEffect , soundEffectVolume);
				}
				//only trigger the ability if we had some kind of effect. Observers will still know that ability was triggered, they just wont see anyone's effect properties.  Not perfect, but the abilities will still work.

				// some functions, such as conditions, aren't core ability triggers. They should be exempt from counting as the ability triggering
				if(CountsAsAbilityTrigger && ParentAbility != null) {
					ParentAbility.OnAbilityTriggered();
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the raw list from affectedType, then narrows it by affectedUnitType and applies
	/// FilterList. For NextClosestEnemyUnit it finally reduces the list to a single unit.
	/// </summary>
	protected List<ICogTargetable> getAffectedUnits(Dictionary<string, object> notificationData){
		List<ICogTargetable> targets = new List<ICogTargetable>();
		
		switch(affectedType){
			//opponent will null can get here.
			case CogAbility.AbilityFunctionAffectedType.FriendlyHero:
				if(unit.ControllingPlayer.hero != null){
					targets.Add(unit.ControllingPlayer.hero);
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.EnemyHero:
				// The opponent is looked up relative to the unit's controlling player.
				CogCombatPlayerController opponent = CogCombatUtil.GetOtherPlayer(unit.ControllingPlayer);
				if(opponent.hero != null){
					targets.Add(opponent.hero);
				}
				break;	
			case CogAbility.AbilityFunctionAffectedType.Self:
				targets.Add ( (ICogTargetable)unit );
				break;
			case CogAbility.AbilityFunctionAffectedType.Targets:
			
				List<ICogTargetable> targetList = null;
				
				// A non-null "targeter" entry takes priority; the "targets" list is used only when
				// there is no targeter key.
				if(notificationData != null && notificationData.ContainsKey("targeter") && (CogAbilityTargeter)notificationData["targeter"] != null){
					targetList = ((CogAbilityTargeter)notificationData["targeter"]).targets;
				}else if(notificationData != null && notificationData.ContainsKey("targets")){
					targetList = (List<ICogTargetable>) notificationData["targets"];
				}
				
				if(targetList != null){
					targets.AddRange(targetList);
				}else{
					print ("[WARN] No targets or targetter was included to getAffectedUnits in " + this.GetType() + ".");
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.AllFriendlyUnits:
				List<ICogTargetable> allFriends = new List<ICogTargetable>();
                if (unit != null) {
                    if ( unit.ControllingPlayer != null ) {
                        foreach ( CogUnitController toTarget in unit.ControllingPlayer.FriendlyUnitList ) {
                            allFriends.Add( (ICogTargetable)toTarget );
                        }
                    } else {
                        Debug.LogWarning( "controlling player is null for " + unit.name );
                    }
                } else {
                    CogUtil.LogError ("[ERROR] Null unit on abilityfunction getting all friends " + this + "  " + gameObject);
                }
				
				targets.AddRange(allFriends);
				break;
			case CogAbility.AbilityFunctionAffectedType.AllEnemyUnits:
				// The enemy is whichever of the two combat players does not control this unit.
				CogCombatPlayerController enemyPlayer = unit.ControllingPlayer == CogCombatController.Instance.playerOne ? CogCombatController.Instance.playerTwo : CogCombatController.Instance.playerOne;
				
				List<ICogTargetable> allEnemies = new List<ICogTargetable>();
				foreach(CogUnitController enemy in enemyPlayer.FriendlyUnitList){
					allEnemies.Add((ICogTargetable) enemy);
				}
				
				targets.AddRange(allEnemies);
				break;
			case CogAbility.AbilityFunctionAffectedType.AllFriendlyMines:
				List<ICogTargetable> friendlyMines = new List<ICogTargetable>();
				// Only built mines on this unit's side are gathered.
				foreach (CogMineController mine in CogMapController.Instance.mines) {
					if (CogUtil.IsFriendly(mine, unit)) {
						if (mine.Built) {
							friendlyMines.Add((ICogTargetable) mine);
						}
					}
				}
				targets.AddRange(friendlyMines);
				break;
			case CogAbility.AbilityFunctionAffectedType.ClosestEnemyNormalMine:
				CogMineController closestEnemyNormalMine = null;
				// Starts at 99, so only mines closer than 99 tiles qualify, and a tie keeps the
				// first mine found. Example: distances 4, 2, 2 choose the first mine at 2.
				int shortestMineDistance = 99;
				foreach (CogMineController mine in CogMapController.Instance.mines) {
					if (!CogUtil.IsFriendly(mine, unit)) {
						if (mine.Built) {
							// Upgraded mines are skipped here; ClosestEnemyMine below accepts
							// them.
							if (mine.Upgraded == false) {
								int distance = CogCombatUtil.DistanceBetweenTiles(unit, mine);
								if (distance < shortestMineDistance){
									shortestMineDistance = distance;
									closestEnemyNormalMine = mine;
								}
							}
						}
					}
				}
				if (closestEnemyNormalMine != null) {
					targets.Add(closestEnemyNormalMine);
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.ClosestEnemyMine:
				CogMineController closestEnemyMine = null;
				int shortestToUpgradedMineDistance = 99;
				foreach (CogMineController mine in CogMapController.Instance.mines) {
					if (!CogUtil.IsFriendly(mine, unit)) {
						if (mine.Built) {
							int distance = CogCombatUtil.DistanceBetweenTiles(unit, mine);
							if (distance < shortestToUpgradedMineDistance){
								shortestToUpgradedMineDistance = distance;
								closestEnemyMine = mine;
							}
						}
					}
				}
				if (closestEnemyMine != null) {
					targets.Add(closestEnemyMine);
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.AttackedTarget:
				if(notificationData.ContainsKey("target")){
					// The "as" cast yields null for a non-targetable value, and that null is still
					// added.
					ICogTargetable attackTarget = notificationData["target"] as ICogTargetable;
					targets.Add(attackTarget);				
				}else{
					Debug.Log("Target data does not have Target: " + this);
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.Attacker:
				// Indexes "attacker" directly and casts it to a unit, so the notification must
				// carry it.
				targets.Add((CogUnitController) notificationData["attacker"]);
				break;
			case CogAbility.AbilityFunctionAffectedType.AllUnits:

                // Allied units are added first, then the enemy player's units.
                List<ICogTargetable> alliedUnits = new List<ICogTargetable>();
                foreach (CogUnitController alliedUnit in unit.ControllingPlayer.FriendlyUnitList)
                {
                    alliedUnits.Add((ICogTargetable)alliedUnit);
                }

                CogCombatPlayerController enemiesCombatPlayer = unit.ControllingPlayer == CogCombatController.Instance.playerOne ? CogCombatController.Instance.playerTwo : CogCombatController.Instance.playerOne;
                List<ICogTargetable> enemies = new List<ICogTargetable>();
                foreach (CogUnitController enemy in enemiesCombatPlayer.FriendlyUnitList)
                {
                    enemies.Add((ICogTargetable)enemy);
                }
			    targets.AddRange(alliedUnits);
                targets.AddRange(enemies);
				break;
			
			case CogAbility.AbilityFunctionAffectedType.SpawnedUnit:
				if(notificationData.ContainsKey("unit")){
					targets.Add((ICogTargetable) notificationData["unit"]);
				}
				break;
			
			case CogAbility.AbilityFunctionAffectedType.Sequence:
				if(notificationData.ContainsKey("targetSequence"))
				{
					List<ICogTargetable> seq = (List<ICogTargetable>) notificationData["targetSequence"];
					// Example: PositionInSequence 2 with a two-element sequence adds nothing.
					if ((seq != null) && (PositionInSequence < seq.Count))
					{
						targets.Add (seq[PositionInSequence]);
					}
				}
				else
				{
					Debug.LogWarning("[WARN] Could not find target sequence!");
				}
				break;
			
			case CogAbility.AbilityFunctionAffectedType.NextClosestEnemyUnit:
				
				//get next closet unit to target that is not affectedUnits
				CogCombatPlayerController plyr = CogCombatUtil.GetOtherPlayer(unit.ControllingPlayer);
				List<ICogTargetable> allunits = new List<ICogTargetable>();
				foreach(CogUnitController currUnit in plyr.FriendlyUnitList){
					allunits.Add((ICogTargetable) currUnit);
				}
				// Writes into the shared notification dictionary, so later listeners of the same
				// notification also see "previousTargets"; the data must therefore be non-null.
				notificationData["previousTargets"] = ParentAbility.AffectedTargets;
				targets.AddRange(allunits);
				// Units already affected by this ability are removed, leaving only untouched
				// enemies as candidates.
				foreach (ICogTargetable targetable in ParentAbility.AffectedTargets) {
					targets.Remove(targetable);
				}
				break;
				
			case CogAbility.AbilityFunctionAffectedType.InitialTarget:
				if (notificationData.ContainsKey("initialTarget")) {
					// An entry that is not an ICogTargetable is ignored.
					if (notificationData["initialTarget"] as ICogTargetable != null) {
					    targets.Add ((ICogTargetable) notificationData["initialTarget"]);
					}
				} else {
				    Debug.LogWarning("[WARN] No initial target supplied. " + this);
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.SecondaryTarget:
				if (notificationData.ContainsKey("secondaryTarget") && notificationData["secondaryTarget"] as ICogTargetable != null) {
					targets.Add ((ICogTargetable) notificationData["secondaryTarget"]);                                                
				}
				break;
              case CogAbility.AbilityFunctionAffectedType.Heroes:
				// The friendly hero is added first, then the opposing player's hero.
				targets.Add ((ICogTargetable) unit.ControllingPlayer.hero);
				targets.Add ((ICogTargetable) CogCombatUtil.GetOtherPlayer(unit.ControllingPlayer).hero);
				break;
			//For OnDestroy triggers - gets the unit that has just been destroyed
			case CogAbility.AbilityFunctionAffectedType.DestroyedUnit:
				if(notificationData.ContainsKey("unit")){
					targets.Add((CogUnitController) notificationData["unit"]);
				}
				break;
			//for OnThisSummonsUnit
			case CogAbility.AbilityFunctionAffectedType.SummonedUnit:
				if(notificationData.ContainsKey("summon")){
					targets.Add((CogUnitController) notificationData["summon"]);
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.SourceUnit:
				// The ability source is added as-is, whether or not SetAbilitySource was called.
				targets.Add(abilitySource);
				break;
			case CogAbility.AbilityFunctionAffectedType.FriendlyHeroOrShrine:
				// The hero is preferred; otherwise only the first shrine of the owning player is
				// taken, because of the break.
				if (unit != null && unit.ControllingPlayer != null && unit.ControllingPlayer.hero != null) {
					targets.Add(unit.ControllingPlayer.hero);
				} else if (_owningPlayer != null) {
					foreach (CogShrineController shrine in _owningPlayer.shrines) {
						targets.Add(shrine);
						break;
					}
				}
				break;
			case CogAbility.AbilityFunctionAffectedType.EnemyHeroOrShrine:
				// The enemy is found from the cached owning player, not from the unit's
				// controlling player.
				CogCombatPlayerController enemyPlr = CogCombatUtil.GetOtherPlayer(_owningPlayer);
				if (enemyPlr != null && enemyPlr.hero != null) {
					targets.Add(enemyPlr.hero);
				} else if (enemyPlr != null) {
					foreach (CogShrineController shrine in enemyPlr.shrines) {
						targets.Add(shrine);
						break;
					}
				}
				break;
			default:
				break;
		}

		// Mine mode keeps only mines. The removals are collected first, because removing from a
		// list during its own foreach throws.
		if(affectedUnitType == CogAbility.AbilityFunctionAffectedUnitType.Mines) {
			// this affects mines, so remove non mine objects (heroes, shrine, priestess, etc)
			List<ICogTargetable> removeTargets = new List<ICogTargetable>();
            foreach(ICogTargetable target in targets) {
				if(!(target is CogMineController)) {
					removeTargets.Add(target);
				}
			}
            foreach(ICogTargetable target in removeTargets) {
				targets.Remove(target);
			}
		} else if(affectedUnitType != CogAbility.AbilityFunctionAffectedUnitType.All &&
		          affectedType != CogAbility.AbilityFunctionAffectedType.AllFriendlyMines &&
		          affectedType != CogAbility.AbilityFunctionAffectedType.ClosestEnemyMine &&
		          affectedType != CogAbility.AbilityFunctionAffectedType.ClosestEnemyNormalMine &&
				affectedType != CogAbility.AbilityFunctionAffectedType.FriendlyHeroOrShrine &&
				affectedType != CogAbility.AbilityFunctionAffectedType.EnemyHeroOrShrine) {
			// this affects units - so remove targets that are not in the same group as what this ability wants
			List<ICogTargetable> removeTargets = new List<ICogTargetable>();
			foreach(ICogTargetable target in targets) {
				if((target is CogUnitController)) {
					if(!CogUtil.GetDescription(affectedUnitType).Contains(((CogUnitController)target).UnitData.CardType.ToString())) {
						removeTargets.Add(target);
					}
				}
			}
            foreach(ICogTargetable target in removeTargets) {
				targets.Remove(target);
			}
		}

        // Passed by ref, so the filters may replace the list instead of editing it.
        CogAbilityTargetFilter.ApplyFilters(ref targets, FilterList, unit, notificationData);

        if (affectedType == CogAbility.AbilityFunctionAffectedType.NextClosestEnemyUnit) {
		    // With more than one candidate, the most recently affected target is the reference
		    // point, and the list shrinks to the one candidate nearest it, or to nothing if none
		    // is found. That reference read needs AffectedTargets to be non-empty. A single
		    // candidate is kept as is.
		    if (targets.Count > 1) {
		        ICogTargetable previousTarget = ParentAbility.AffectedTargets[ParentAbility.AffectedTargets.Count-1];
		        ICogTargetable lastTarget = CogCombatUtil.GetNextClosestTargetInList(previousTarget, targets);
		        targets = new List<ICogTargetable>();
		        if (lastTarget != null) {
    		        targets.Add(lastTarget);
		        }
		    }
		}

		return targets;
	}

    public List<ICogTargetable> RunFiltersOnTargets(List<ICogTargetable> targets) {
        // Runs the same filters with no notification data; the list returned may be a different
        // instance from the one passed in.
        CogAbilityTargetFilter.ApplyFilters(ref targets, FilterList, unit, null);
        return targets;
    }

    virtual protected bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
        // The base returns false, so only overrides produce combat-log entries.
        return false;
    }
	
	/// <summary>
	/// Registered for "cogNewTurnStarted" during setup and removed in OnDestroy.
	/// </summary>
	void OnTurnStarted(Dictionary<string, object> notificationData){
		//unit activated, do whatever on turn effects it has.
	}
	
	public override string ToString(){
		string cardId;
		if (ParentAbility != null && ParentAbility.AbilityData != null){
			cardId = ParentAbility.AbilityData.CardID;
		}else{
			cardId = "Unspecified";
		}
		// Used in the warnings above, to identify the card and the concrete function type.
		return base.ToString () + "ID: " + cardId + "  Type: " + this.GetType();
	}
	
    /// <summary>
    /// Frees up memory from an Ability Function Card prefab attached to a unit.
    /// This also removes references that keep this ability function from being deleted
    /// by the Garbage collector.
    /// </summary>
	protected override void OnDestroy()
    {
        // Every handler is removed under the trigger's name, whichever one was registered, plus
        // the new-turn listener. An exception skips the remaining removals and is logged rather
        // than thrown.
        try
        {
		    base.OnDestroy ();

            if (ParentAbility != null)
            {
                ParentAbility.RemoveFunction(this);
            }

            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, CogUtil.GetDescription(triggerType), OnUnitEnteredAura);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, CogUtil.GetDescription(triggerType), OnAfterOrBeforeUnitAttacks);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, CogUtil.GetDescription(triggerType), OnDoAbilityFunction);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, CogUtil.GetDescription(triggerType), OnThisDoAbilityFunction);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, CogUtil.GetDescription(triggerType), OnAfterOrBeforeUnitDamaged);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNewTurnStarted", OnTurnStarted);
		} catch (System.Exception e) {
			Debug.LogError("Error while destroying ability function: " + e.Message);
		}
	}

    /// <summary>
    /// This sorts the contents of Ability Function Cards (attached to a unit) by priority.
    /// </summary>
	public override int GetCompareValue () {
		// The sort key comes from the attached unit; without a unit, every function compares as 0.
		return unit != null ? unit.GetCompareValue() : 0;
	}
}
