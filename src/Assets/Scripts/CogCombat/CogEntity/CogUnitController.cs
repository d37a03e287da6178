/*
 * Drives one combat unit on the tile map. It builds the unit from card data and tracks hit points,
 * attribute modifiers, conditions, abilities and per-turn action budgets, and it animates
 * movement, attacks and death. Notifications such as assault start or reset, turn end and ability
 * setup switch selection tiles and action budgets on and off, and the unit sends its own
 * notifications when it enters or leaves tiles, is hit or dies. MoveToTile, KnockbackToTile,
 * ChargeToTile and FloatToTile set the start time and the tiles of a move, then Update advances
 * the drawn position each frame until StopMovement and EndRunSequence close the sequence.
 * OfficialTile changes as soon as a move starts, while visualTile and Gridspace follow the drawn
 * position. For pooled reuse, AwakeHelper builds state, StartHelper subscribes to notifications,
 * and Disassemble tears both down through CleanUp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmoothMoves;
using Holoville.HOTween;
using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Combat unit component. It owns all per-unit combat state, and other controllers reach it through
/// the interfaces listed here.
/// </summary>
public class CogUnitController : CogSortableMonoBehaviour,
	ICogTargetable,
	ICogUnitConditionAffectable,
	ICogMapOccupiable,
	ICogControllable,
	ICogDefendable,
	IPoolableController,
	IComparable<ICogTargetable>
{
	protected const float FADEOUT_DURATION 			= 2.0f;
	protected const float CRIT_FLASH_DURATION 		= 0.35f;
	protected const float MAX_FLYING_OFFSET 		= 8;
	/// <summary>
	/// Divisor in GetTotalRunTime that turns path length divided by speed into seconds.
	/// </summary>
	protected const float GLOBAL_SPEED_MODIFIER		= 64;
	
	/// <summary>
	/// Ability ids applied to every spawn before the abilities listed in the unit data. Blank
	/// entries are skipped.
	/// </summary>
	public List<string> initialAbilities;
	
	/// <summary>
	/// Weapon effect objects created by PlayAttackWeaponEffects. CleanupWeaponEffects destroys
	/// them.
	/// </summary>
	protected List<GameObject> 	_weaponEffects;
	
	public GameObject shadowPrefab;

	[HideInInspector]
	public bool SkipGraveYardOnDeath = false;

	/// <summary>
	/// Animation components gathered from the wing effect when the data asks for wings to animate
	/// with the unit. The list stays null otherwise.
	/// </summary>
	protected List<Animation> _wingAnimations;
		
	// Use this for sorting duplicate cards ONLY DUPLICATE CARD IDs SHOULD USE THIS!!!!!!!!
	public long CardInstanceId;
	
	/// <summary>
	/// -1 means no instance id is assigned. Disassemble resets it to this value.
	/// </summary>
	protected int _unitInstanceId = -1;
	public long TransferredCardInstanceId = -1; //Used to have a Unit Card ID persist from one Dragging Unit to an Actual Spawned Unit

	/// <summary>
	/// Data the unit was built from. UnitData returns _overridingUnitData instead while that is
	/// set.
	/// </summary>
	protected CogUnitData 		_unitData;
	protected CogUnitData 		_overridingUnitData;

	private GameObject 	_damageIndicator;
	
	private int _cardLevel;
	
	/// <summary>
	/// Alpha that RestoreColor puts back into ColorModifier.
	/// </summary>
	private float _opacityDefault = 1.0f;

	/// <summary>
	/// Its alpha is the unit's current opacity. SetUnitOpacity writes it, and Dragging and
	/// AddEffect read it back for effects.
	/// </summary>
	public Color ColorModifier = new Color(1f, 1f, 1f);

	/// <summary>
	/// Logical tile that the map node points at. Moves assign it at their start, so it already
	/// holds the destination while the sprite is still travelling. (-1,-1) means the unit is not
	/// placed.
	/// </summary>
	protected Vector2 _officialTile = new Vector2(-1, -1);
	/// <summary>
	/// Tile the sprite currently stands on. Walking advances it one waypoint at a time, and jumps
	/// and teleports set it to OfficialTile when they land.
	/// </summary>
	protected Vector2 visualTile = new Vector2();
	/// <summary>
	/// Target of the current walking step. UpdateWalkPosition interpolates from _movementStartTile
	/// towards this tile.
	/// </summary>
	protected Vector2 destinationTile = new Vector2(-1,-1);
	
	/// <summary>
	/// Effects that follow the unit's opacity changes and are destroyed in CleanUp. This includes
	/// the shadow.
	/// </summary>
	protected List<GameObject> 										_currentEffects = new List<GameObject>(); // These are all the currently active effect prefabs
	/// <summary>
	/// Fractional map position of the drawn unit. During a walk it lies between tiles, for example
	/// halfway from (2,3) to (3,3) it is (2.5,3).
	/// </summary>
	private Vector2 															_gridspace;
	
	/// <summary>
	/// One list per UnitAttribute value, filled in AwakeHelper. Order matters because GetAttribute
	/// applies modifiers one after another.
	/// </summary>
	protected Dictionary<CogConstants.UnitAttribute,List<CogAttributeModifier>> attributeModifiers;

	/// <summary>
	/// Movement points left this turn. ResetActions refills it from the Move attribute, and
	/// MoveToTile subtracts the distance of each move.
	/// </summary>
	protected int _movesThisTurn;
	protected int _attacksThisTurn;
	protected bool _canActivateMineThisTurn;
	protected bool _canActivateAbilityThisTurn;

	protected int hitPoints;
	
	private List<CogUnitCondition> _unitConditions;
	
	protected List<CogUnitOffset> _offsets;
	protected List<CogUnitOffset> _scaleMultipliers;

	private List<GameObject> _currentAbilities;
	/// <summary>
	/// Counter rather than flag, so several stealth sources can overlap. The unit stays stealthed
	/// until every source has called RemoveStealthedCount.
	/// </summary>
	private int _stealthedCount = 0;
	protected CogCombatPlayerController 	_owningPlayer;
	protected CogCombatPlayerController 	_controllingPlayer;
	
	protected CogConstants.Facing 				_unitFacing 		= CogConstants.Facing.Right;

	protected bool selected = false;
	/// <summary>
	/// Last action tag. PerformAction reads it to decide which tile sets to clear.
	/// </summary>
	public string lastAction;
	
	protected CogConstants.MovementType _currentMovementType;

	/// <summary>
	/// Offset that raises flying units. The CurrentMovementType setter adds it to _offsets or
	/// removes it.
	/// </summary>
	private CogUnitFlyingOffset flyingOffset;

	public CogConstants.MovementType CurrentMovementType
	{
		get
		{
			return _currentMovementType;
		}
		// Switching into flying adds a new flying offset unless one is already in _offsets, and
		// switching out removes it. _offsets must already exist, which is why AwakeHelper creates
		// it before assigning the movement type.
		set
		{
			_currentMovementType = value;
			if(IsFlying())
			{
				if(flyingOffset == null || !_offsets.Contains(flyingOffset))
				{
					flyingOffset = new CogUnitFlyingOffset();
					Add(flyingOffset);
				}
			}
			else if(flyingOffset != null)
			{
				Remove(flyingOffset);
				flyingOffset = null;
			}
		}
	}

	/// <summary>
	/// Unscaled size of the unit. HOTween tweens it through BaseScale when the unit is selected or
	/// deselected.
	/// </summary>
	protected float _currentScale;
	
	protected tk2dBaseSprite 	sprite = null;

	protected GameObject _shadow;
	
	/// <summary>
	/// Remembers where a move began, how long it was and which stealthed unit was hit, so that a
	/// unit landing on a hidden enemy can be sent back.
	/// </summary>
	protected LocatedStealthInfo  _locatedStealthInfo = new LocatedStealthInfo();
	/// <summary>
	/// False from the start of a move until EndRunSequence. Unlike moving, it stays false through
	/// landing and through the pause of a delayed knockback.
	/// </summary>
	protected bool											movementSequenceEnded = true;
	/// <summary>
	/// Path stored destination-first: the last element is the next tile to walk to, and index 0 is
	/// the final tile.
	/// </summary>
	protected List<Vector2>							waypoints = new List<Vector2>();
	public GameObject Shadow { get { return _shadow;} }
	protected string _postSwapAnimationEffect = null;
	
	public CogConstants.Facing Facing { get { return _unitFacing; } }

	private CogWalkBehavior _moveBehavior;
	protected CogAttackBehavior attackBehavior;
	protected CogMineInteractBehavior mineInteractBehavior;
	public bool Moving { get { return moving; } }
	/// <summary>
	/// True while Update should advance position or height each frame.
	/// </summary>
	protected bool moving;
	public bool IsMoving()
	{
		return !movementSequenceEnded;
	}
	public float Height { get { return _height; } }
	/// <summary>
	/// Set while a knockback is moving the unit. It switches to fixed speed and stops
	/// SetImmediateDestination from turning the unit.
	/// </summary>
	protected bool _knockedBack;
	protected Vector2 _knockedBackLocation;
	protected bool _charge;
	/// <summary>
	/// Set by FloatToTile. It chains rise, glide and descent through UpdateHeight and StopMovement.
	/// </summary>
	protected bool _manipulate;
	
	/// <summary>
	/// Shadow alpha, shadow scale and starting z saved when a jump begins, so the shadow can be
	/// faded and restored. Null when no jump is running.
	/// </summary>
	private JumpInfo jumpInfo = null;

	/// <summary>
	/// Vertical lift of the sprite above its tile. Walk and standing positions add it to the y
	/// coordinate.
	/// </summary>
	private float _height;
	/// <summary>
	/// Ceiling for rising in UpdateHeight, scaled by device resolution. With deviceScale 1 it is
	/// 50.
	/// </summary>
	private float _maxHeight = 50 * CogCommonController.deviceScale;
	private bool _modifyHeight;
	private float _heightDelta;
	/// <summary>
	/// Frame time carried over between calls to TicksSinceLastUpdate.
	/// </summary>
	private float leftoverTime = 0.0f;
	/// <summary>
	/// Speed used by GetTotalRunTime when it is above zero. It is reset to RunSpeed after each
	/// move.
	/// </summary>
	protected float tempSpeed;
	protected float _movementStartTime;
	private Vector2 _movementStartTile;
	/// <summary>
	/// Teleport timeline in seconds. The tile switches at TeleportChangeTileTime and the whole
	/// sequence ends at TeleportTotalMovementTime.
	/// </summary>
	public float TeleportTotalMovementTime = 3.5f;
	public float TeleportChangeTileTime = 2.0f;
	
	protected bool _canBeAttacked = true;
	/// <summary>
	/// Tile saved when an assault starts, restored on assault reset.
	/// </summary>
	protected Vector2 assaultStart_currentTile = new Vector2();
	
	private bool _canMove = true;
	/// <summary>
	/// Movement is allowed only when the flag is set and no disable requests are outstanding.
	/// </summary>
	public bool CanMove
	{
		get { return _canMove && _moveDisableCount <= 0; }
		set { _canMove = value; }
	}
	private int _moveDisableCount = 0;
	/// <summary>
	/// Disable requests stack, so two sources each add one and each remove one. Removal never drops
	/// the count below zero.
	/// </summary>
	public void AddDisableMove()
	{
		_moveDisableCount ++;
	}
	public void RemoveDisableMove()
	{
		if(_moveDisableCount > 0)
		{
			_moveDisableCount --;
		}
	}
	/// <summary>
	/// Passing true sets the count to 100, so the unit stays disabled until 100 removals or an
	/// override with false.
	/// </summary>
	public void DisableMoveOverride(bool value)
	{
		if(value)
		{
			_moveDisableCount = 100;
		}
		else
		{
			_moveDisableCount = 0;
		}
	}
	
	/// <summary>
	/// Same counted scheme as movement, checked by CanActivateAbilityThisTurn.
	/// </summary>
	private int _abilityDisabledCount = 0;
	public void AddDisableAbility()
	{
		_abilityDisabledCount ++;
	}
	public void RemoveDisableAbility()
	{
		if(_abilityDisabledCount > 0)
		{
			_abilityDisabledCount --;
		}
	}
	public void DisableAbilityOverride(bool value)
	{
		if(value)
		{
			_abilityDisabledCount = 100;
		}
		else
		{
			_abilityDisabledCount = 0;
		}
	}

	/// <summary>
	/// Setting the level also resets current hit points to the leveled maximum, so a level change
	/// always heals to full.
	/// </summary>
	public int CardLevel
	{
		get 
		{ 
			return _cardLevel;
		}
		set 
		{ 
			_cardLevel = value;
			// Reads through GetAttribute, so attributeModifiers must be initialised before the
			// first assignment.
			SetCurrentHitPoints(GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints));
		}
	}

	private bool _deployed = false;

	private bool _dragging = false;
	public bool Dragging
	{
		get 
		{
			return _dragging;
		}
		set 
		{
			// Effects change only when the value actually changes. Dragging hides them entirely
			// and releasing brings back the unit's current alpha.
			if(value != _dragging)
			{
				if(value)
				{
					SetEffectOpacity(0.0f);
				}
				else
				{
					SetEffectOpacity(ColorModifier.a);
				}
			}
			_dragging = value;
		} 
	}

	public bool DroppedSucceeded { get; set; }

	/// <summary>
	/// Ability activation needs the per-turn flag and no outstanding disable requests.
	/// </summary>
	public bool CanActivateAbilityThisTurn { get { return _canActivateAbilityThisTurn && _abilityDisabledCount <= 0; } set {_canActivateAbilityThisTurn = value;} }

	public virtual bool IsEssential()
	{
		return false;
	}

	public bool CanBeAttacked { get { return _canBeAttacked; } set { _canBeAttacked = value; }}

	/// <summary>
	/// Falls back to 0 when the unit has no data.
	/// </summary>
	protected virtual float RunSpeed
	{
		get
		{
			if(this.UnitData != null)
			{
				return this.UnitData.RunSpeed;
			}
			return 0;
		}
	}

	public Vector2 Gridspace
	{
		set
		{
			_gridspace = value;
		}
		get
		{
			return _gridspace;
		}
	}
	
	public int MovesThisTurn
	{
		get
		{
			return _movesThisTurn;
		}
	}
	
	public int AttacksThisTurn
	{
		get
		{
			return _attacksThisTurn;
		}
	}

	/// <summary>
	/// While set, Defend applies no damage and later removes the unit's Deflect conditions.
	/// </summary>
	public bool DeflectingAttack
	{
		get
		{
			return _deflectingAttack;
		}
		set
		{
			_deflectingAttack = value;
		}
	}

	public int HitPoints
	{
		get
		{
			return hitPoints;
		}
	}
	
	/// <summary>
	/// Direction of the last attack against this unit. Die passes it to Kill.
	/// </summary>
	public CogConstants.AttackDirection attackedDirection;
	protected CogConstants.AttackDirection attackingDirection;
	protected CogConstants.AttackType enemyAttackType;
	
	protected CogAttackInfo _attackInfo; 
	/// <summary>
	/// Damage after defence from the last Defend. AnimateHit shows it once the hit delay has
	/// passed.
	/// </summary>
	protected int AppliedDamage;

	protected bool _deflectingAttack = false;

	/// <summary>
	/// Hit points saved when the assault starts, restored on assault reset.
	/// </summary>
	protected int assaultStart_hitPoints = 0;
	protected bool _willCrit = false;

	private bool _canAttack = true;
	/// <summary>
	/// Attacking is allowed only when the flag is set and no disable requests are outstanding.
	/// </summary>
	public bool CanAttack 
	{
		get {return _canAttack && _attackDisableCount <= 0;}
		set {_canAttack = value;}
	}

	/// <summary>
	/// Counted disable requests, handled like movement and ability disables.
	/// </summary>
	private int _attackDisableCount = 0;
	public int AttackDisableCount { get { return _attackDisableCount; } }
	public void AddDisableAttack()
	{
		_attackDisableCount ++;
	}
	public void RemoveDisableAttack()
	{
		if(_attackDisableCount > 0)
		{
			_attackDisableCount --;
		}
	}
	public void DisableAttackOverride(bool value)
	{
		if(value)
		{
			_attackDisableCount = 100;
		}
		else
		{
			_attackDisableCount = 0;
		}
	}

	/// <summary>
	/// True while at least one stealth source is active.
	/// </summary>
	public bool Stealthed()
	{
		return _stealthedCount > 0;
	}

	public void RemoveStealthedCount()
	{
		if(_stealthedCount > 0)
		{
			_stealthedCount --;
		}
	}
	
	public void AddStealthedCount()
	{
		_stealthedCount ++;
	}

	/// <summary>
	/// True when the unit is stealthed and the viewing player does not control it. The viewer is
	/// the active player in test games and the local player otherwise. EnableSelectionTiles uses it
	/// to hide hidden enemies.
	/// </summary>
	public bool StealthTargetingCheck
	{
		get 
		{
			if(CogGameManager.Instance.TestGame)
			{
				return Stealthed() && CogGamePhaseController.Instance.activePlayer != ControllingPlayer;
			}
			else
			{
				return Stealthed() && CogCombatController.Instance.LocalPlayer != ControllingPlayer;
			}
		}
	}

	/// <summary>
	/// Wall-clock time in seconds of the last floating text shown. Update uses it to space queued
	/// texts.
	/// </summary>
	private double lastCombatTextTime = 0;

	public float BaseScale
	{
		get
		{
			return _currentScale;
		}
		set
		{
			_currentScale = value;
		}
	}
	
	/// <summary>
	/// Multiplies the base scale by every registered scale multiplier. For example, base 1.2 with
	/// multipliers 0.5 and 2 gives 1.2.
	/// </summary>
	public float GetScale()
	{
		return _currentScale * GetBaseScaleMultiplier();
	}
		
	#region ON AWAKE
	/// <summary>
	/// Second half of setup. AwakeHelper runs it right away unless asked to wait for animations,
	/// and the caller then runs it.
	/// </summary>
	public virtual void AwakePostAnimations()
	{
		AddWingsFromData(_unitData);
		
		BuildEffects(_unitData.EffectsPrefabs);
		
		// The shadow goes into _currentEffects so that it fades with the unit and is destroyed in
		// CleanUp.
		if(shadowPrefab != null)
		{
			_shadow = (GameObject)GameObject.Instantiate(shadowPrefab);
			
			// Ties the shadow's grounded behaviour to this unit so it can follow it.
			CogUnitBehavior b = _shadow.GetComponent<CogGroundedBehavior>();
			if(b != null)
			{
				b.SetUnit(this,null);
			}
			
			this._currentEffects.Add(_shadow);
		}
	}
	
	/// <summary>
	/// Builds wings only when the data enables them. A named wing effect is used when one is given
	/// and the default Effects/Wings otherwise.
	/// </summary>
	public void AddWingsFromData(CogUnitData data)
	{
		if(data.ShowWings)
		{
			if(!string.IsNullOrEmpty(data.WingEffect))
			{
				GameObject wingObject = BuildEffect(data.WingEffect);
				if(wingObject == null)
				{
					Debug.LogError("[MG] Could not find wingObject: " + data.WingEffect);
				}
				// For animated wings, every Animation under every instance of every prefab
				// behaviour on the wing object is collected.
				if(data.AnimateWingsWithUnit && wingObject != null)
				{
					_wingAnimations = new List<Animation>();
					CogPrefabBehavior[] pbs = wingObject.GetComponents<CogPrefabBehavior>();
					foreach(var pb in pbs)
					{
						List<GameObject> objs = pb.GetInstances();
						foreach(var obj in objs)
						{
							Animation[] anims = obj.GetComponentsInChildren<Animation>();
							foreach(var anim in anims)
							{
								_wingAnimations.Add(anim);
							}
						}
					}
				}
			}
			else
			{
				BuildEffect("Effects/Wings");
			}
		}
	}
	
	/// <summary>
	/// Resets all per-spawn state from _unitData, which must already be set. Pooled units go
	/// through this again on each reuse, so every collection is rebuilt here rather than cleared.
	/// </summary>
	protected virtual void AwakeHelper(bool includeAbilities = true, bool waitForAnimation = false)
	{		
		base.gameObject.SetActive(true);
	
		_weaponEffects = new List<GameObject>();
		
		Dragging = false;
		DroppedSucceeded = false;
		
		// Raw hit points from the data. CardLevel at the end replaces them with the leveled
		// maximum.
		hitPoints = _unitData.MaxHitPoints;
		BaseScale = _unitData.BaseScale;
		
		tempSpeed = RunSpeed;
		
		// Both offset lists must exist before CurrentMovementType is assigned, because its setter
		// may add the flying offset.
		_offsets = new List<CogUnitOffset>();
		_scaleMultipliers = new List<CogUnitOffset>();
		
		this.CurrentMovementType = UnitData.MovementType;
								
		// An empty list for every attribute value, so later attribute lookups find a key for each
		// attribute.
		attributeModifiers = new Dictionary<CogConstants.UnitAttribute, List<CogAttributeModifier>>();
		foreach(CogConstants.UnitAttribute att in Enum.GetValues(typeof(CogConstants.UnitAttribute)))
		{
			attributeModifiers[att] = new List<CogAttributeModifier>();
		}
		
		_currentAbilities = new List<GameObject>();
		
		_unitConditions = new List<CogUnitCondition>();
		
		queuedFloatingCombatText = new List<KeyValuePair<string, CogConstants.FloatingTextColors>>();

		// Parks the sprite off screen at (-width, -height) until the unit is placed on a tile.
		scaleBehavior.SetPosition(new Vector3(-Screen.width,-Screen.height,0));
		
		//Add abilities at every spawn because it should never spawn as the same unit
		if(includeAbilities)
		{
			// Initial abilities are loaded straight from ability data. Unit-data abilities below
			// go through the version pool first.
			foreach(string initialAbility in initialAbilities)
			{
				if(initialAbility != null && initialAbility.Trim().Length > 0)
				{
					CogAbilityData initialAbilityData = CogDataManager.GetAbilityData(
						initialAbility,null);
					
					// The fatal dialog does not stop the loop, and ApplyAbility then logs a
					// warning and returns null for the missing data.
					if(initialAbilityData == null)
					{
						CogWindowController.Instance.ShowFatalGameErrorDialog(
							"Unable to load ability data for ability " + initialAbility
							+ ". This is a fatal error");
					}

					ApplyAbility(initialAbilityData, this);
				}
			}
			foreach(string abilityID in _unitData.Abilities)
			{
				// Skips blank ids and the literal "none" in any letter case.
				if(abilityID != null
					&& abilityID.Trim().Length > 0 && !abilityID.ToLower().Equals("none"))
				{
					CogAbilityData abilityData = null;
					// Uses the pooled version of the ability when the game manager holds one, and
					// loads it from data otherwise.
					if(!CogGameManager.Instance.AbilityVersionPool.ContainsKey(abilityID))
					{
						abilityData = CogDataManager.GetAbilityData(abilityID,null);
					}
					else
					{
						abilityData = CogGameManager.Instance.AbilityVersionPool[abilityID];
					}
					
					if(abilityData == null)
					{
						CogWindowController.Instance.ShowFatalGameErrorDialog(
							"Unable to load ability data for ability " + abilityID
							+ ". This is a fatal error");
					}
					
					ApplyAbility(abilityData, this);
				}
			}
		}
		if(!waitForAnimation)
		{
			AwakePostAnimations();
		}
		
		// Runs last because the setter reads GetAttribute, which needs the modifier lists built
		// above.
		CardLevel = 1;
	}
	
	public void BuildEffects(List<string> effectPaths)
	{
		foreach(string effectPath in effectPaths)
		{
			BuildEffect(effectPath);
		}
	}
	
	/// <summary>
	/// Creates an effect on this unit. addToCurrent is also forwarded to ApplyEffect, and when it
	/// is true the effect joins _currentEffects for opacity changes and cleanup.
	/// </summary>
	public GameObject BuildEffect(string effectPath, bool addToCurrent = true)
	{
		GameObject effect = CogCombatUtil.ApplyEffect(this,effectPath,null,null,addToCurrent);
		if(addToCurrent)
		{
			_currentEffects.Add(effect);
		}
		return effect;
	}
	
	/// <summary>
	/// Registers an outside effect and brings it to the unit's current alpha at once. Registering
	/// the same effect twice has no further effect.
	/// </summary>
	public void AddEffect(GameObject effect)
	{
		if(effect != null)
		{
			UpdateOpacity(effect,ColorModifier.a);
			if(!_currentEffects.Contains(effect))
			{
				_currentEffects.Add(effect);
			}
		}
	}
	
	public void RemoveEffect(GameObject effect)
	{
		if(effect != null)
		{
			if(_currentEffects.Contains(effect))
			{
				_currentEffects.Remove(effect);
			}
		}
	}
	#endregion
	
	#region EFFECTS AND SOUND INIT FROM INHERITED CLASSES
	
	public string genericLandEffect;
	public bool AlwaysIncludeGenericHit = false;
	public string genericHitEffect;
	public string boneHitParticles;
	public string rockHitParticles;
	public string sparkHitParticles;
	public string woodHitParticles;
	
	/// <summary>
	/// Fills in default effect paths for inspector fields left as empty strings. A field set to
	/// null is left null.
	/// </summary>
	protected void InitEffects()
	{
		if(genericLandEffect == string.Empty)
		{
			genericLandEffect = "Effects/GenericUnitLandEffect";
		}
			
		if(genericHitEffect == string.Empty)
		{
			genericHitEffect = "Effects/Impact_Hit";
		}
		
		if(boneHitParticles == string.Empty)
		{
			boneHitParticles = "Effects/impact_bone";
		}
		
		if(rockHitParticles == string.Empty)
		{
			rockHitParticles = "Effects/impact_rock";
		}
		
		if(sparkHitParticles == string.Empty)
		{
			sparkHitParticles = "Effects/impact_spark";
		}
		
		if(woodHitParticles == string.Empty)
		{
			woodHitParticles = "Effects/impact_wood";
		}
	}
	
	public AudioSource movementAudio;
	public AudioClip walkingAudio;
	public AudioClip flyingAudio;
	public AudioClip teleportAudio;
	public AudioClip jumpAudio;
	public AudioClip jumpLandAudio;
	#endregion

	#region START, UPDATE, DESTROY
	/// <summary>
	/// Caches the optional behaviours. Any of them may be null, which is why later code checks them
	/// before use.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake();
		InitEffects();
				
		_moveBehavior = gameObject.GetComponent<CogWalkBehavior>();
		attackBehavior = gameObject.GetComponent<CogAttackBehavior>();
		mineInteractBehavior = gameObject.GetComponent<CogMineInteractBehavior>();
	}
	
	/// <summary>
	/// Subscribes every notification handler. CleanUp removes the same pairs, so any handler added
	/// here needs a matching removal there.
	/// </summary>
	protected virtual void StartHelper()
	{
		SetMovementAudio();
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogAssaultStarted", OnAssaultStarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogAssaultReset",OnAssaultRestarted);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogRetryModeStarted",OnRetryModeStarted);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogPhaseInfoUpdated", OnPhaseUpdated);
		
		// Two handlers are registered for cogTurnEnded and two for cogAssaultReset, and they run
		// as separate responders.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogAssaultReset", OnEndSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogTurnEnded", OnEndSelected);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogTurnEnded", DisableSelection);
				
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogUnitRemovedFromPlay", OnUnitRemovedFromPlay);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogEnableUnits", EnableSelection);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogDeselectAndDisableUnits", DeselectAndDisable);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogActivatedAbilitySetup",DisableSelection);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogAbilityCanceled",EnableSelection);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogActivatedAbilityUsed",EnableSelection);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogAbilityUsed",EnableSelection);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGameObjectDestroyed", OnGameObjectDestroyed);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogEnemyUnitDoneMoving", RefreshSelection);
		
	}
	
	protected override void Start()
	{
		base.Start();
		StartHelper();
	}
	
	/// <summary>
	/// Each frame: show at most one queued floating text, apply offsets, then either advance the
	/// current move or just refresh scale.
	/// </summary>
	protected override void Update ()
	{
		base.Update();
		if(queuedFloatingCombatText.Count > 0)
		{
			double currentTime = CogUtil.SecondsSinceEpoch();
			// Shows queued texts at least 1.25 seconds apart by wall-clock time, so a burst of
			// hits appears one by one instead of stacked.
			if(lastCombatTextTime + 1.25 < currentTime)
			{
				lastCombatTextTime = currentTime;
				// The lock matches the one in AddFloatingCombatText, which guards the queue.
				lock(queuedFloatingCombatText)
				{
					ShowFloatingCombatText(queuedFloatingCombatText[0].Key, queuedFloatingCombatText[0].Value);
					queuedFloatingCombatText.RemoveAt(0);
				}
			}
		}
		
		UpdateOffsets();

		// A float's rise and descent run through UpdateHeight while _modifyHeight is set. All
		// other movement runs through UpdateMovingPosition.
		if(moving)
		{
			if(_modifyHeight)
			{
				UpdateHeight();
			}
			else
			{
				UpdateMovingPosition();
			}
		}
		else
		{
			UpdateScale();
		}
	}

	protected virtual void ResetOffsets()
	{
	}

	/// <summary>
	/// Repositions the unit each frame when it has offsets, for example a flying bob, except while
	/// dead or being dragged.
	/// </summary>
	protected virtual void UpdateOffsets()
	{
		if(!IsDead() && !Dragging && _offsets != null && _offsets.Count > 0)
		{
			if(CogMapController.Instance != null)
			{
				transform.position = GetPositionFromMapForTile(Gridspace, true);
			}
		}
	}
	
	#endregion
	
	#region COG MONOBEHAVIOUR
	
	/// <summary>
	/// Sets the data first because AwakeHelper reads _unitData.
	/// </summary>
	public virtual void InitializeWithData(CogUnitData unitData, bool includeAbilities = true)
	{
		_unitData = unitData;
		AwakeHelper(includeAbilities);
	}
	
	/// <summary>
	/// Rebuilds a pooled unit from its current data and subscribes to notifications again.
	/// </summary>
	public virtual void Assemble()
	{
		AwakeHelper ();
		StartHelper();
	}
	
	/// <summary>
	/// Returns the unit to the pool: deactivates it, clears identity and tile state, then CleanUp
	/// destroys abilities and effects and unsubscribes handlers.
	/// </summary>
	public void Disassemble()
	{
		base.gameObject.SetActive(false);
		Dragging = false;
		DroppedSucceeded = false;
		_unitInstanceId = -1;
		_overridingUnitData = null;
		// Nulling these means modifier and condition calls must wait for the next AwakeHelper.
		// RemoveUnitAttributeModifier checks for this.
		attributeModifiers = null;
		_unitConditions = null;
		sprite = null;
		_officialTile = new Vector2(-1, -1);
		visualTile = new Vector2();
		destinationTile = new Vector2(-1, -1);
		ResetOffsets();
		
		CleanUp();
	}
	
	#endregion
	
	#region FLOATING COMBAT TEXT
		/// <summary>
		/// Creates a new floating text object each time and hands it this unit as anchor.
		/// </summary>
		private void ShowFloatingCombatText(string text, CogConstants.FloatingTextColors color)
		{
				GameObject go = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource("Gui/FloatingCombatText", string.Empty, true));
				
				CogFloatingCombatText fct = go.GetComponent<CogFloatingCombatText>();
				fct.Display(this,text, color);
		}
	
	
		private List<KeyValuePair<string, CogConstants.FloatingTextColors>> queuedFloatingCombatText =
		new List<KeyValuePair<string, CogConstants.FloatingTextColors>>();
	
		/// <summary>
		/// Queues a floating text instead of showing it now. Update releases one per 1.25 seconds.
		/// </summary>
		public void AddFloatingCombatText(string text, CogConstants.FloatingTextColors color)
		{
			lock(queuedFloatingCombatText)
			{
				queuedFloatingCombatText.Add(
					new KeyValuePair<string, CogConstants.FloatingTextColors>(text,color));
			}
		}
	#endregion
	
	#region Update Helper Methods	
	public bool IsFlying () 
	{
		return this._currentMovementType == CogConstants.MovementType.Fly;
	}
	
	/// <summary>
	/// Converts frame time into 1/60-second ticks and limits catch-up after slow frames. Ticks
	/// above one are halved and the other half is carried into leftoverTime. For example, a 1/30 s
	/// frame with nothing carried gives 2 ticks, which become 1.5, and 0.5/60 s is carried over.
	/// </summary>
	private float TicksSinceLastUpdate()
	{	
		float idealTimePerUpdate = 1.0f/60.0f;
		float totalElapsedTime = Time.deltaTime + leftoverTime;
		
		float totalUpdateTicks = totalElapsedTime / idealTimePerUpdate;
		
		//Clamp at 2x ideal time
		if(totalUpdateTicks > 1.0f)
		{
			float additionalTicks = (totalUpdateTicks - 1.0f) / 2.0f;
			totalUpdateTicks = 1.0f + additionalTicks;
			leftoverTime = (additionalTicks) * idealTimePerUpdate;
		}
		else
		{
			leftoverTime = totalElapsedTime - ((totalUpdateTicks-1.0f)*idealTimePerUpdate);
			totalUpdateTicks = 1.0f;
		}
		
		return totalUpdateTicks;
	}
	
	/// <summary>
	/// Raises or lowers the sprite by _heightDelta per tick. _heightDelta is per 1/60 s, so a frame
	/// worth 1.5 ticks moves 1.5 times as far.
	/// </summary>
	public void UpdateHeight()
	{
		// Reached the ceiling while rising. A float restarts its movement clock so the glide is
		// timed from now, and anything else stops here.
		if(_heightDelta > 0 && _height >= _maxHeight)
		{
			_modifyHeight = false;
			if(_manipulate)
			{
				_movementStartTime = Time.realtimeSinceStartup;
			}
			else
			{
				moving = false;
				SelectedEnd ();
			}
			return;
		}
		
		// Ledge
		if(_heightDelta < 0 && _height <= 0)
		{
			// Reached the ground while falling. Height is clamped to exactly 0 so repeated floats
			// do not drift.
			_heightDelta = 0;
			_height = 0;
			_modifyHeight = false;
			moving = false;
			if(_manipulate)
			{
				EndRunSequence();
			}
			else
			{
				SelectedEnd();
			}
			return;
		}
		
		// End movement
		if(_heightDelta == 0)
		{
			// A zero delta ends height changes after this last step.
			_modifyHeight = false;
		}
		
		float heightStep = _heightDelta * TicksSinceLastUpdate();
		_height += heightStep;
		
		// Moves the sprite by the same step that was added to _height, so both stay in step.
		scaleBehavior.AddToLocalPosition( new Vector3(0, heightStep, 0));
	}
	
	/// <summary>
	/// Snaps the unit onto visualTile, including offsets and any height.
	/// </summary>
	public virtual void UpdateStandingPosition ()
	{
		Gridspace = visualTile;
		scaleBehavior.SetLocalPosition(GetPositionFromMapForTile(visualTile, true) + new Vector3(0,_height,0));
		
	}

	/// <summary>
	/// Facing comes from the controlling side: player one faces right and the other player faces
	/// left.
	/// </summary>
	public void RefreshFacingDirection()
	{
		_unitFacing = ControllingPlayer == CogCombatController.Instance.playerOne ? CogConstants.Facing.Right : CogConstants.Facing.Left;
	}

	/// <summary>
	/// Picks the per-frame routine for the movement type. Teleports move only through their Invoke
	/// timers, and jumps follow a curve. Floats and knockbacks always use the straight walk
	/// interpolation, whatever the movement type.
	/// </summary>
	public void UpdateMovingPosition ()
	{
		if(this._currentMovementType == CogConstants.MovementType.Teleport && !_manipulate && !_knockedBack)
		{
			return;
		}
		else if(this._currentMovementType == CogConstants.MovementType.Jump && !_manipulate && !_knockedBack)
		{
			UpdateJumpPosition();
			return;
		}
		UpdateWalkPosition();
	}
		
	protected virtual void ApexOfJumpReached()
	{
	}
	
	/// <summary>
	/// Moves a jump along a one-second quadratic curve from visualTile to OfficialTile, and fades
	/// and shrinks the shadow around the midpoint.
	/// </summary>
	private void UpdateJumpPosition()
	{
		
		
		// Progress from 0 to 1 over one second. It can start below zero because MoveToTile sets
		// the start time into the future by the animation delay, and it is clamped to 0 until
		// then.
		float percentOfTime = (Time.realtimeSinceStartup - this._movementStartTime) / (1.0f);
		
		if(percentOfTime < 0.0f)
		{
			percentOfTime = 0.0f;
		}
		
		//Apex of Jump Animation
		if(percentOfTime > 0.5f && jumpInfo.reachedApex == false)
		{				
			// Fires once, the first frame after the halfway point.
			ApexOfJumpReached();
			jumpInfo.reachedApex = true;
		}
		
		//Final state of Jump
		if(percentOfTime >= 1.0)
		{
			// Landing: the shadow gets back its saved alpha and scale, and tile notifications are
			// sent before visualTile changes, because DispatchTileNotifications compares
			// visualTile with destinationTile.
			tk2dBaseSprite spriteRenderer = _shadow.GetComponent<tk2dBaseSprite>();
			CogUnitBehavior shadow_b = _shadow.GetComponent<CogUnitBehavior>();
			
			Color resetColor = spriteRenderer.color;
			
			spriteRenderer.color = new Color(resetColor.r,resetColor.g,resetColor.b,jumpInfo.initialShadowAlpha);
			shadow_b.baseScale = jumpInfo.initialShadowScale;
			
			PlayLandEffects(true);
			DispatchTileNotifications();
			
			jumpInfo = null;
			_height = 0;
			visualTile = OfficialTile;
			
			StopMovement();
			EndRunSequence();
			return;
		}
		
		// Both ends use map positions without offsets.
		Vector3 initial = CogMapController.Instance.GetPositionForEntry(this.visualTile,10);
		Vector3 final = CogMapController.Instance.GetPositionForEntry(this.OfficialTile,10);

		float maxX = Mathf.Max(initial.x,final.x);
		float minX = Mathf.Min(initial.x,final.x);
		float maxY = Mathf.Max(initial.y,final.y);
		
		// The control point sits midway in x and 200 device-scaled units above the higher end, so
		// every jump arcs upward.
		float midX = ((maxX - minX) / 2.0f + minX);
		float newHighPointY = maxY + (200 * CogCommonController.deviceScale);
		
		
		//Two point Bezier equation...high point in middle
		double mt = System.Math.Pow(1.0 - percentOfTime,2);
		// Quadratic Bezier weights. At t = 0.5 they are 0.25, 0.5 and 0.25, so with both ends at y
		// 0 and deviceScale 1 the peak y is 0.5 × 200 = 100.
		double nt = 2 * percentOfTime * (1 - percentOfTime);
		double ot = System.Math.Pow(percentOfTime,2);
		
		float xPos = (float)(mt * initial.x + (nt * (midX)) + (ot * final.x));
		float yPos = (float)(mt * initial.y + (nt * (newHighPointY)) + (ot * final.y));
		
		float changeInY = final.y - initial.y;
		// _height is the distance above the straight line between the two ends, which is 100 at
		// the peak in that example.
		float yPosOnLinearPath = ((changeInY) * percentOfTime) + initial.y;
		
		_height = yPos - yPosOnLinearPath;
		
		//Handling the shadow
		if(_shadow != null && jumpInfo != null)
		{
			tk2dBaseSprite spriteRenderer = _shadow.GetComponent<tk2dBaseSprite>();
			CogUnitBehavior shadow_b = _shadow.GetComponent<CogUnitBehavior>();
			
			Color resetColor = spriteRenderer.color;
			
			// The shadow shrinks and fades towards half on the way up and grows back on the way
			// down. For example, at t = 0.25 it is at 0.75 and at t = 0.75 it is again at 0.75.
			if(percentOfTime <= 0.5f)
			{
				spriteRenderer.color = new Color(resetColor.r,resetColor.g,resetColor.b,jumpInfo.initialShadowAlpha * (1.0f - percentOfTime));
				shadow_b.baseScale = jumpInfo.initialShadowScale * (1.0f - percentOfTime);
			}
			else
			{
				spriteRenderer.color = new Color(resetColor.r,resetColor.g,resetColor.b,jumpInfo.initialShadowAlpha * percentOfTime);
				shadow_b.baseScale = jumpInfo.initialShadowScale  * (percentOfTime);
			}
		}
		//Done Handling the shadow
		
		//Z Position tracking to avoid Weird Z-sorting effect during the jump
		float changeInZ = final.z - initial.z;

		// z moves linearly from the saved starting z, so draw order changes smoothly while the y
		// coordinate arcs.
		float setZPosition = changeInZ * percentOfTime;
		
		Vector3 position = new Vector3(xPos,yPos,(jumpInfo.initialUnitZ + setZPosition));
		
		this.scaleBehavior.SetPosition(position);
		// Gridspace follows the curve so anything reading it sees the mid-air position.
		Gridspace = CogMapController.Instance.mapspace.MapspaceToGridspace(position);
		
	}

	/// <summary>
	/// Interpolates linearly from _movementStartTile to destinationTile. At the end of each step it
	/// sends leave and enter notifications, checks for hidden enemies and then either starts the
	/// next waypoint or stops.
	/// </summary>
	private void UpdateWalkPosition()
	{
		CogUnitController stealthedUnit = null;
		
		Vector2 start = this._movementStartTile;
		Vector2 end = this.destinationTile;
		
		Vector2 delta = end - start;
		
		float timeMoving = Time.realtimeSinceStartup - _movementStartTime;
		
		float totalDistance = GetDistanceBetween(start,end);
	
		float totalTime =  GetTotalRunTime(totalDistance);
		
		// Time-based progress, capped at 1. For a step lasting 0.5 s, 0.25 s in gives 0.5, halfway
		// between the tiles.
		float percentOfMovement = Mathf.Min(1.0f, timeMoving / totalTime);
	
		Vector2 currentPath = delta * percentOfMovement;
		
		// Reaching 1 exactly is guaranteed by the cap above, so this comparison is reliable.
		bool atEndOfTile = percentOfMovement == 1f;
		
		if(!atEndOfTile)
		{
			Gridspace = start + currentPath;
		}
		else
		{
			//Update Tile Position
			List<Vector2> oldTiles = GetOccupiedTiles(this.visualTile);
			visualTile = destinationTile;
			Gridspace = destinationTile;
			List<Vector2> newTiles = GetOccupiedTiles(destinationTile);
			
			// Tiles covered before and after the step are compared, so multi-tile units only
			// report the edge tiles that changed.
			foreach(Vector2 old in oldTiles)
			{
				if(!newTiles.Contains(old))
				{
					Dictionary<string,object> data = new Dictionary<string, object>();
					data.Add("unit",this);
					data.Add("location",old);
					CogNotificationController.Instance.SendNotification("cogUnitLeftLocation",data);
				}
			}
			
			foreach(Vector2 newTile in newTiles)
			{
				if(!oldTiles.Contains(newTile))
				{
					Dictionary<string,object> data = new Dictionary<string, object>();
					data.Add("unit",this);
					data.Add("location",newTile);
					CogNotificationController.Instance.SendNotification("cogUnitEnteredLocation",data);
				}
			}
			
			//Check tiles for stealth
			
			bool tileHasStealthUnit = false;
			
			// Hidden units belong to the other side.
			CogCombatPlayerController stealthController = (ControllingPlayer == CogCombatController.Instance.playerOne)
				? CogCombatController.Instance.playerTwo : CogCombatController.Instance.playerOne;
			foreach(Vector2 tile in GetOccupiedTiles(destinationTile))
			{
				if(stealthController.GetStealthedUnitTiles().Contains(tile))
				{
					tileHasStealthUnit = true;
					stealthedUnit = CogCombatUtil.GetUnitOccupyingSpace(tile, this);
				}
			}
			
			// Stepping onto a hidden unit ends the walk here. OfficialTile is pulled back to this
			// tile and the rest of the path is dropped.
			if(tileHasStealthUnit)
			{
				_locatedStealthInfo.tileHasStealthUnit = true;
				OfficialTile = destinationTile;
				
				// Refunds unspent movement: waypoints[0] is the final tile that was planned, so
				// the distance from it to where the unit stopped is given back.
				if(waypoints.Count > 0)
				{
					Vector2 lastTile = waypoints[0];
					int distanceMoved = CogCombatUtil.DistanceBetweenTiles(lastTile, destinationTile);
					_movesThisTurn += distanceMoved;
				}
				
				waypoints.Clear();
			}
						
			// Drops the step just finished, which is the last element because waypoints are stored
			// destination-first.
			if(waypoints.Count > 0)
			{
				waypoints.RemoveAt(waypoints.Count - 1);
			}

			if(waypoints.Count > 0)
			{
				SetImmediateDestination(waypoints[waypoints.Count-1]);
			}
			else if(_attackInfo != null && _attackInfo.KnockbackInfo.DoKnockback && !_attackInfo.KnockbackInfo.KnockbackMoveUnit)
			{
				// After a knockback that does not move the unit, stopping is delayed 0.2 s so the
				// hit can play first.
				Invoke("StopMovement", 0.2f);
			}
			else
			{
				StopMovement();
			}
		}
		
		Vector3 newPosition = GetPositionFromMapForTile(this.Gridspace) + new Vector3(0,_height, 0);
		
		scaleBehavior.SetPosition(newPosition);
		UpdateScale();
		
		// Remembers the start of the step as the tile to bounce back to. Once a hidden unit is
		// found, the unit is pushed back instead.
		if(!_locatedStealthInfo.tileHasStealthUnit)
		{
			_locatedStealthInfo.lastDestination = start;
		}
		else
		{
			EndRunSequence();
			WalkedOntoStealth(stealthedUnit);
		}
	}
	
	/// <summary>
	/// Pushes the unit one tile back to the start of the step where it found the hidden unit, using
	/// a knockback that moves it.
	/// </summary>
	protected virtual void WalkedOntoStealth(CogUnitController stealthedUnit)
	{
		CogAttackInfo info = new CogAttackInfo();
		info.KnockbackInfo.DoKnockback = true;
		info.KnockbackInfo.KnockbackCount = 1;
		info.KnockbackInfo.KnockbackMoveUnit = true;
		_attackInfo = info;			
		_locatedStealthInfo.tileHasStealthUnit = false;
		
		_locatedStealthInfo.stealthedUnit = stealthedUnit;
		KnockbackToTile(_attackInfo,_locatedStealthInfo.lastDestination);
	}

	
	/// <summary>
	/// Drops the hidden unit's Stealthed conditions and plays the stealth effect on it. The list is
	/// copied first because RemoveUnitCondition changes UnitConditions during the loop.
	/// </summary>
	protected void RevealStealthedUnit()
	{
		List<CogUnitCondition> remove = new List<CogUnitCondition>();
		remove.AddRange(_locatedStealthInfo.stealthedUnit.UnitConditions);
		foreach(CogUnitCondition condition in remove)
		{
			if(condition.ConditionKey == "Stealthed")
			{
				_locatedStealthInfo.stealthedUnit.RemoveUnitCondition(condition);
			}
		}

		//calling RemoveUnitCondition will remove the stealth ability
		CogCombatUtil.ApplyEffect(_locatedStealthInfo.stealthedUnit,
			"Effects/Assassin_Stealth", null);
	}

	/// <summary>
	/// Sends leave notifications for tiles only in visualTile's footprint and enter notifications
	/// for tiles only in destinationTile's footprint. Callers must run it before visualTile is
	/// updated.
	/// </summary>
	private void DispatchTileNotifications()
	{
		List<Vector2> oldTiles = GetOccupiedTiles(visualTile);
		List<Vector2> newTiles = GetOccupiedTiles(destinationTile);
		foreach(Vector2 old in oldTiles)
		{
			if(!newTiles.Contains(old))
			{
				Dictionary<string,object> data = new Dictionary<string,object>();
				data.Add("unit",this);
				data.Add("location",old);
				CogNotificationController.Instance.SendNotification("cogUnitLeftLocation",data);
			}
		}
		
		foreach(Vector2 newTile in newTiles)
		{
			if(!oldTiles.Contains(newTile))
			{
				Dictionary<string,object> data = new Dictionary<string,object>();
				data.Add("unit",this);
				data.Add("location",newTile);
				CogNotificationController.Instance.SendNotification("cogUnitEnteredLocation",data);
			}
		}
	}
	
	/// <summary>
	/// Ends the current movement phase and runs follow-ups: it ends a charge, finishes a knockback
	/// (which may pass the hit on), starts a float's descent, and resets speed.
	/// </summary>
	private void StopMovement ()
	{
		moving = false;
			
		// StopChargeAnimation may turn the unit back after a charge from behind.
		if(_charge)
		{
			_charge = false;
			StopChargeAnimation();
			Dictionary<string,object> notificationInfo = new Dictionary<string, object>();
			notificationInfo.Add("unit",this);
			CogNotificationController.Instance.SendNotification("cogUnitStoppedCharging",notificationInfo);
		}
		
		if(_knockedBack)
		{
			_knockedBack = false;
			
			EndRunSequence();
			
			// A unit knocked into another one turns that collision into a new attack on the unit
			// it hit.
			if(_attackInfo != null && _attackInfo.KnockbackInfo.UnitKnockedInto != null)
			{			
				CogAttackInfo newInfo = CogKnockbackInfo.CreateAttackInfoForKnockedIntoUnits(
					this,_attackInfo.KnockbackInfo.UnitKnockedInto);
				
				ICogDefendable unitKnockedInto = newInfo.Defender;
				
				unitKnockedInto.Defend(newInfo);
			}
		}
		
		// A float is not finished when the glide stops. Ground units start falling by flipping the
		// height delta, while flyers stay up and end at once.
		if(_manipulate)
		{
			moving = true;
			if(CurrentMovementType != CogConstants.MovementType.Fly)
			{
				_modifyHeight = true;

				_heightDelta *= -1;
			}
			else
			{
				EndRunSequence ();
			}
		}
		
		// Drops any speed override, for example the one set by FloatToTile.
		tempSpeed = RunSpeed;
		
		if(movementAudio != null)
		{
			movementAudio.Stop();
		}
		else
		{
			//Warning
			MonoBehaviour.print("UNIT NEEDS MOVEMENT AUDIO SOURCE");
		}
	}

	/// <summary>
	/// Closes a movement sequence for everyone: it notifies listeners, lets selection scale revert,
	/// reselects the unit if it was the last one selected, and asks others to refresh when this was
	/// an enemy move.
	/// </summary>
	protected void EndRunSequence()
	{
		CogNotificationController.Instance.SendNotification("cogUnitFinishedMove", "unit", this);
		
		movementSequenceEnded = true;
		
		if(_manipulate)
		{
			_manipulate = false;
		}

		// willBeReselected is true so the combat controller knows the deselect is only temporary.
		SelectedEnd(false, true); 
		if(CogGamePhaseController.Instance.lastSelectedUnit == this)
		{
			Select(false);
		}
		
		RefreshFacingDirection();

		// Units handle cogEnemyUnitDoneMoving through RefreshSelection and refresh their tiles
		// after the enemy's move.
		if(ControllingPlayer != CogGamePhaseController.Instance.activePlayer)
		{
			//Refresh Tile Visibility
			CogNotificationController.Instance.SendNotification("cogEnemyUnitDoneMoving");
		}
	}

	/// <summary>
	/// Computes the layer-adjusted scale, multiplies x by (int)_unitFacing, and applies it to the
	/// scale behaviour. Neutral (1,1,1) is returned before the map exists.
	/// </summary>
	public virtual Vector3 UpdateScale()
	{
		if(gameObject == null)
		{
			return Vector3.one;
		}
		if(CogMapController.Instance == null)
		{
			return Vector3.one;
		}

		// The map turns the unit's own scale into a scale for its render layer.
		Vector3 scale = CogMapController.Instance.GetScaleForLayer(gameObject.layer,GetScale());
		
		// y reuses the x value of the layer scale, and facing changes only the horizontal part.
		Vector3 newScale = new Vector3((int)_unitFacing * scale.x, scale.x, scale.z);
		
		if(scaleBehavior != null)
		{
			scaleBehavior.SetLocalScale(newScale);
		}
		
		return newScale;
	}
	#endregion

	#region ICogTargetable Methods We will accept
	
	/* 
	
	ICogTargetableTile
	
	 */
	public void SetTile(Vector2 newTile)
	{
		// The first placement marks the unit deployed, which lets the ControllingPlayer setter
		// register it with the combat controller afterwards.
		if(!_deployed)
		{
			_deployed = true;
		}

		// Placement is instant: logical and visual tiles match and the sprite snaps without
		// animation. Placing on the current tile does nothing.
		if(newTile != OfficialTile)
		{
			OfficialTile = newTile;
			visualTile = newTile;
			UpdateStandingPosition();
		}
	}
	
	public Vector2 GetTile()
	{
		return OfficialTile;
	}
	
	/// <summary>
	/// Offsets are included only for flying units unless the caller asks otherwise.
	/// </summary>
	public virtual Vector3 GetPositionFromMapForTile(Vector2 tile)
    {
        return GetPositionFromMapForTile(tile,IsFlying());
    }
	
	public virtual Vector3 GetPositionFromMapForTile(Vector2 tile, bool includeOffsets)
	{
		Vector3 position = CogMapController.Instance.GetPositionForEntry(tile,10);
		if(includeOffsets)
		{
			position += GetOffset();
		}
		return position;
	}
	
	/* 
		
	ICogTargetableUnit

	 */
    public List<Vector2> GetOccupiedTiles()
    {
        // Footprint at the unit's logical tile.
        return GetOccupiedTiles(OfficialTile);
    }
	
	/// <summary>
	/// A single tile at the anchor here. Larger units can return more, and every footprint-based
	/// notification uses this method.
	/// </summary>
	public virtual List<Vector2> GetOccupiedTiles(Vector2 anchor)
	{
		List<Vector2> newList = new List<Vector2>();
		newList.Add(anchor);
		return newList;
	}

	/// <summary>
	/// Moves node ownership from the old tile to the new one. The old node is cleared only if it
	/// still points at this unit, so another unit already moved there keeps its place.
	/// </summary>
	protected virtual void SetOfficialTile(Vector2 next)
	{
		CogMap.Node node = CogMapController.Instance.GetSmallNode(_officialTile);
		if(node != null && node.Unit == this)
		{
			node.Unit = null;
		}
		
		_officialTile = next;
		
		node = CogMapController.Instance.GetSmallNode(_officialTile);
		// An invalid tile is logged, but _officialTile still takes the new value.
		if(node == null)
		{
			Debug.LogError("[ERROR: Unit " + this + " placed on Invalid Tile: " + _officialTile);
		}
		else
		{
			node.Unit = this;
		}
	}
	
	public int GetMaxHitPoints()
	{
		return GetAttribute (CogConstants.UnitAttribute.MaximumHitPoints);
	}
	
	public int GetCurrentHitPoints()
	{
		return hitPoints;
	}
	
	/// <summary>
	/// Clamps only from above. Values below zero are kept, and Defend treats zero or less as death.
	/// </summary>
	public virtual void SetCurrentHitPoints(int points)
	{
		points = Math.Min(points, GetAttribute (CogConstants.UnitAttribute.MaximumHitPoints));
		hitPoints = points;
	}
	
	public int GetCurrentMoves()
	{
		return _movesThisTurn;
	}
	
	public virtual bool IsDead()
	{
		return _isDead;
	}
	
	/// <summary>
	/// Starts from the stat for the current card level and applies, in list order, only modifiers
	/// marked ActAsBaseData.
	/// </summary>
	public int GetBaseAttribute(CogConstants.UnitAttribute attribute)
	{
		int output = CogUtil.GetLeveledStat(CardLevel, attribute, UnitData);
		if(attributeModifiers != null && attributeModifiers.ContainsKey(attribute))
		{
			foreach(CogAttributeModifier modifier in attributeModifiers[attribute])
			{
				if(modifier.ActAsBaseData)
				{
					output = modifier.GetModifiedAttribute(output);
				}
			}
		}
		else
		{
			// Reached before AwakeHelper or after Disassemble, when the lists are missing. The
			// leveled stat is returned unmodified.
			Debug.LogError("Attribute modifiers does not contain list for " + attribute.ToString());
		}
		
		return output;
	}
	
	/// <summary>
	/// Base value first, then every remaining modifier in list order. For example, an additive +2
	/// followed by a ×2 multiplier on a base of 3 gives 10, and in the opposite order 8.
	/// </summary>
	public int GetAttribute(CogConstants.UnitAttribute attribute)
	{
		int output  = 0;
		
		output = GetBaseAttribute(attribute);
		
		if(attributeModifiers.ContainsKey(attribute))
		{
			foreach(CogAttributeModifier modifier in attributeModifiers[attribute])
			{
				if(!modifier.ActAsBaseData)
				{
					output = modifier.GetModifiedAttribute(output);
				}
			}
		}
			
		return output;
	}
	
	public void AddUnitAttributeModifier(CogAttributeModifier modifier)
	{
		List<CogAttributeModifier> list = attributeModifiers[modifier.UnitAttribute];
		// Added before the side effects, so the GetAttribute calls below already include the new
		// modifier.
		list.Add(modifier);
		
		switch(modifier.UnitAttribute)
		{
			case CogConstants.UnitAttribute.Move:
				if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Additive)
				{
					// Extra moves apply to the current turn at once, but a negative additive never
					// takes away moves already held. With 2 moves, +1 gives 3 and −1 leaves 2.
					_movesThisTurn = Mathf.Max(_movesThisTurn + (int)modifier.ModifierAmount, _movesThisTurn);
				}
				break;
				
			case CogConstants.UnitAttribute.MaximumHitPoints:
				if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Additive)
				{
					// Current hit points shift by the amount and are clamped to the new maximum by
					// SetCurrentHitPoints.
					SetCurrentHitPoints(hitPoints + (int)modifier.ModifierAmount);
				}
				else if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Subtractive)
				{
					SetCurrentHitPoints(hitPoints + (int)modifier.ModifierAmount);
				}
				else if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Multiplicative)
				{
					SetCurrentHitPoints((int)(hitPoints * modifier.ModifierAmount));
				}
				else if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Absolute)
				{
					// Absolute sets hit points directly and shows the change as healing text.
					SetHealth((int)modifier.ModifierAmount);
				}
				break;
		}
	}
	
	
	/// <summary>
	/// Undoes the turn-level effects of AddUnitAttributeModifier and keeps current values within
	/// the new limits.
	/// </summary>
	public void RemoveUnitAttributeModifier(CogAttributeModifier modifier)
	{
		// Returns quietly when the unit has already been torn down.
		if(attributeModifiers == null || !attributeModifiers.ContainsKey(modifier.UnitAttribute))
		{
			//This occurs when a unit dies while adding a modifier from an ability
			return;
		}
		
		List<CogAttributeModifier> list = attributeModifiers[modifier.UnitAttribute];
		list.Remove(modifier);
		
		switch(modifier.UnitAttribute)
		{
		case CogConstants.UnitAttribute.Move:
				if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Additive)
				{
						// Removing +1 from 3 remaining moves leaves 2, then the cap below keeps
						// the result within the Move attribute.
						_movesThisTurn -= (int)modifier.ModifierAmount;
				}
                else if(modifier.AttributeModifierType == CogAttributeModifier.ModifierType.Absolute)
                {
                    _movesThisTurn = GetAttribute(CogConstants.UnitAttribute.Move);
                }

				_movesThisTurn = Mathf.Min(_movesThisTurn, GetAttribute (CogConstants.UnitAttribute.Move));
				break;
				
			case CogConstants.UnitAttribute.MaximumHitPoints:
				// Hit points above the lowered maximum are cut down to it, and lower values are
				// unchanged.
				SetCurrentHitPoints (Mathf.Min (GetCurrentHitPoints (), GetAttribute (CogConstants.UnitAttribute.MaximumHitPoints)));
					break;
		}
	}
	/* 

	ICogDropTargetableUnit
	
	 */

	public virtual CogCombatPlayerController OwningPlayer{
		
		get {
			return _owningPlayer;
		}
		
		// A unit with no controller is controlled by its owner.
		set {
			_owningPlayer = value;
			if(ControllingPlayer == null)
			{
				ControllingPlayer = value;
			}
			RefreshFacingDirection();
		}
	}
	
	public virtual CogCombatPlayerController ControllingPlayer{
		
		get {
			return _controllingPlayer;
		}
		
		// The combat controller's registration is tied to the controlling side, so the unit is
		// removed first and added back only once it is deployed.
		set {
			CogCombatController.Instance.RemoveUnit(this);
			_controllingPlayer = value;
			RefreshFacingDirection();
			if(_deployed)
			{
				CogCombatController.Instance.AddUnit(this);
			}
		}
	}
	
	public void DisableSelectionTiles()
	{
		this.EnableSelectionTiles(false);
	}
	
	private List<GameObject> selectTileObjects = new List<GameObject>();
	private List<GameObject> selectNeutralTileObjects = new List<GameObject>();
	
	/// <summary>
	/// Shows or removes the clickable tiles under the unit. Passing true still hides them unless
	/// the unit is deployed, idle, unselected, alive, selectable, not hidden from the viewer, and
	/// the phase is Assault or Waiting.
	/// </summary>
	public void EnableSelectionTiles(bool enable)
	{
		if(!_deployed || moving || selected
			|| IsDead() || !IsSelectable()
			|| (CogGamePhaseController.Instance.currentPhase != CogGamePhaseController.Phase.Assault
			    && CogGamePhaseController.Instance.currentPhase != CogGamePhaseController.Phase.Waiting)
			|| StealthTargetingCheck)
		{
			enable = false;
		}
		
		if(enable)
		{
			// The active player's own units get friendly tiles. Every other unit gets neutral
			// tiles, kept in a second list so both can be removed.
			bool myUnit = CogGamePhaseController.Instance.activePlayer == ControllingPlayer;
			if(myUnit)
			{
				foreach(Vector2 occupiedTile in GetOccupiedTiles())
				{		                
					CogUnitSelectionTile selectionTile = CogInteractionTile.FetchTile<CogUnitSelectionTile>(occupiedTile);
					selectionTile.SetupTile(occupiedTile, null, this, null);
				
					if(!selectTileObjects.Contains(selectionTile.gameObject))
					{
						selectTileObjects.Add(selectionTile.gameObject);
					}
				}
			}
			else
			{			
				foreach(Vector2 occupiedTile in GetOccupiedTiles())
				{		                
					CogUnitSelectionTile selectionTile = CogInteractionTile.FetchTile<CogUnitSelectionTile>(occupiedTile);
					selectionTile.useFriendly = false;
					selectionTile.SetupTile(occupiedTile, null, this, null);
				
					if(!selectNeutralTileObjects.Contains(selectionTile.gameObject))
					{
						selectNeutralTileObjects.Add(selectionTile.gameObject);
					}
				}
			}
		}
		else
		{
			// Disabling removes every tile created so far and clears both lists.
			foreach(GameObject obj in selectTileObjects)
			{
				CogInteractionTile.DestroyInteraction<CogUnitSelectionTile>(obj);
			}
			
			selectTileObjects.Clear();
			
			foreach(GameObject obj in selectNeutralTileObjects)
			{
				CogInteractionTile.DestroyInteraction<CogUnitSelectionTile>(obj);
			}
			
			selectNeutralTileObjects.Clear();
		}
	}
	
	/// <summary>
	/// Refills turn budgets: full moves from the Move attribute, exactly one attack, mine use,
	/// movement and ability activation. It does not touch the disable counters.
	/// </summary>
	public virtual void ResetActions()
	{
		_movesThisTurn = GetAttribute(CogConstants.UnitAttribute.Move);
		_attacksThisTurn = 1;
		CanActivateMineThisTurn = true;
		CanMove = true;
		_canActivateAbilityThisTurn = true;
		CogNotificationController.Instance.SendNotification("cogUnitActionsReset");
	}
	
	/// <summary>
	/// Snapshots hit points and tile so an assault reset can rewind to this point.
	/// </summary>
	private void OnAssaultStarted(Dictionary<string, object> notificationData)
	{
		assaultStart_hitPoints = hitPoints;
		assaultStart_currentTile = OfficialTile;
		
		visualTile = OfficialTile;
		
		_willCrit = false;
		
		ResetActions ();
		
		EnableSelectionTiles(true);
	}

	private void OnRetryModeStarted(Dictionary<string, object> notificationData)
	{
		SelectedEnd();
		EnableSelectionTiles(false);
	}
	
	/// <summary>
	/// Rewinds hit points, tile and budgets to the assault-start snapshot and rebuilds selection
	/// tiles.
	/// </summary>
	private void OnAssaultRestarted(Dictionary<string, object> notificationData)
	{
		SetCurrentHitPoints(assaultStart_hitPoints);
		SetTile(assaultStart_currentTile);
		
		ResetActions();
		ResetSelectionTiles();
	}
	
	/// <summary>
	/// Removing first makes the following enable start from an empty list.
	/// </summary>
	public void ResetSelectionTiles()
	{
		EnableSelectionTiles(false);
		EnableSelectionTiles(true);
	}

	/// <summary>
	/// Rebuilds action tiles of a selected unit, for example after an enemy finished moving and the
	/// board changed.
	/// </summary>
	private void RefreshSelection(Dictionary<string,object> notificationData)
	{
		if(selected)
		{
			SelectedEnd(false);
			Select(false);
		}
	}
	
	private void OnPhaseUpdated(Dictionary<string, object> notificationData)
	{
	}
		
	#endregion
	
	#region SELECTION
	public virtual bool IsSelectable()
	{
		return true;
	}

	/// <summary>
	/// Selects the unit visually and, on the local player's live turn, shows its move, attack and
	/// mine targets. Dead or unselectable units are ignored.
	/// </summary>
	public void Select(bool tween = true)
	{
		if(IsDead() || !IsSelectable())
		{
			//NEVER SELECT A DEAD UNIT
			return;
		}
		
		// The scale-up and selection registration happen even when it is not this unit's turn, so
		// enemy units can still be inspected.
		SelectedStart(tween);
		
		if(!CogGamePhaseController.Instance.IsUnitsTurn(this))
		{
			return;
		}
	
		if(!CogGamePhaseController.Instance.InPlayback
			&& CogGamePhaseController.Instance.IsLocalPlayersTurn())
		{
			if(CanMoveThisTurn())
			{
				// Move targets need action points, unless the unit is partway through its moves.
				// With Move 4, 2 moves left and no AP the tiles still show, but with 4 left and no
				// AP they do not.
				if(CogGamePhaseController.Instance.HasAp || (_movesThisTurn > 0 && _movesThisTurn < GetAttribute(CogConstants.UnitAttribute.Move)))
				{
					_moveBehavior.aStarIsh(OfficialTile, _movesThisTurn);
				}
			}

			if(CogGamePhaseController.Instance.HasAp)
			{
				if(CanAttackThisTurn())
				{
					attackBehavior.SetupTargets();
				}
				if(CanActivateAMineThisTurn())
				{
					mineInteractBehavior.SetupTargets();
				}
			}
		}
	}
	
	public bool CanMoveThisTurn()
	{
		return _moveBehavior != null && _movesThisTurn > 0 && CanMove;
	}
	
	public bool CanAttackThisTurn()
	{
		return attackBehavior != null && _attacksThisTurn > 0 && CanAttack;
	}
	
	public bool CanActivateAMineThisTurn()
	{
		return mineInteractBehavior != null && CanActivateMineThisTurn;
	}
	
	private void OnUnitRemovedFromPlay(Dictionary<string, object> notificationData)
	{
		RefreshActionTiles();
	}
	
	private void OnEndSelected(Dictionary<string, object> notificationData)
	{
		SelectedEnd();
	}
	
	private void DeselectAndDisable(Dictionary<string, object> notificationData)
	{
		SelectedEnd();
		EnableSelectionTiles(false);
	}
	
	private void DisableSelection(Dictionary<string, object> notificationData)
	{
			EnableSelectionTiles(false);
	}
	
	private void EnableSelection(Dictionary<string, object> notificationData)
	{
		if(!CogCombatGuiController.Instance.InLockedAbilityState)
		{
			EnableSelectionTiles(true);
		}
		else
		{
			Debug.LogWarning("Game in Locked State. Don't Enable Selection");
		}
	}
	
	public virtual bool CanActivateMineThisTurn
	{
		get {return _canActivateMineThisTurn;}
		set {_canActivateMineThisTurn = value;}
	}
	
	/// <summary>
	/// Tells listeners an action happened and clears the tile sets that stay stale afterwards. A
	/// move clears all three sets. An attack clears attack tiles only once the unit has no attack
	/// left.
	/// </summary>
	private void PerformAction()
	{
		//Refresh tiles that will not be refreshed by Multiplayer
		
		bool includeMoves = false;
		bool includeAttack = false;
		bool includeMine = false;
		
		//Always refresh both tiles if one of them will be refreshed
		if(lastAction == "cogUnitActionNewMove" || lastAction == "cogUnitActionContinueMove")
		{
			includeMoves = true;
			includeAttack = true;
			includeMine = true;
		}
		else if (lastAction == "cogUnitActionAttack" && this.Ready == false)
		{
			includeAttack = true;
		}
		else if (lastAction == "cogUnitActionInteract")
		{
			includeMine = true;
		}	
			
		Dictionary<string,object> notificationInfo = new Dictionary<string, object>();
		notificationInfo.Add("unit",this);

		CogNotificationController.Instance.SendNotification("cogUnitPerformAction",notificationInfo);

		// With no action points left, attack and mine tiles always go. Move tiles go when moves
		// are used up or untouched, because a partly spent move can still continue without AP.
		if(!CogGamePhaseController.Instance.HasAp)
		{
			includeAttack = true;
			includeMine = true;
						
			if(_movesThisTurn <= 0 || _movesThisTurn >= this.GetAttribute(CogConstants.UnitAttribute.Move))
			{
				includeMoves = true;
			}
		}
		
		if(_moveBehavior != null && includeMoves)
		{
			_moveBehavior.RemoveTiles();
		}
		
		if(attackBehavior != null && includeAttack)
		{
			attackBehavior.RemoveTiles();
		}
		
		if(mineInteractBehavior != null && includeMine)
		{
			mineInteractBehavior.RemoveTiles();
		}
	}
	
	/// <summary>
	/// Marks the unit selected and scales it up. Calling it again while selected does nothing.
	/// </summary>
	protected virtual void SelectedStart(bool tween = true)
	{
		if(selected)
		{
			return;
		}
		
		selected = true;
		
		CogCombatController.Instance.SelectUnit(this);
		
		CogGamePhaseController.Instance.lastSelectedUnit = this;
		
		if(IsBaseScale())
		{
			float toScale = UnitData.SelectedScale;
			if(tween)
			{
				// Flying units skip the scale-up when tweening.
				if(!IsFlying())
				{
					HOTween.To(this, UnitData.SelectedScaleDuration, "BaseScale", toScale);
				}
			}
			else
			{
				BaseScale = toScale;
			}
		}
		EnableSelectionTiles(false);
	}
	
	public void SelectedEnd()
	{
		SelectedEnd (true, false);
	}
	
	/// <summary>
	/// Removes action tiles and, unless the unit is mid-move, deselects it, tweens it back to base
	/// scale and shows its selection tiles again.
	/// </summary>
	public virtual void SelectedEnd(bool tween, bool willBeReselected=false)
	{
		if(_moveBehavior != null)
		{
			_moveBehavior.RemoveTiles();
		}
		if(attackBehavior != null)
		{
			attackBehavior.RemoveTiles();
		}
		if(mineInteractBehavior != null)
		{
			mineInteractBehavior.RemoveTiles();
		}
		
		//Stop Unit from reverting to original scale in the middle of moving
		if(!this.movementSequenceEnded)
		{
			// Only the flag is cleared here. Deselection and scale revert come from EndRunSequence
			// when the move finishes.
			selected = false;
			return;
		}
	
		if(selected)
		{
			selected = false;
			
			CogCombatController.Instance.DeselectUnit(this, willBeReselected);
		}
		
		// Runs even when the unit was not selected, so any leftover selected scale is undone.
		if(!IsBaseScale())
		{
			float toScale = UnitData.BaseScale;
			if(tween)
			{
				HOTween.To(this, UnitData.SelectedScaleDuration, "BaseScale", toScale);
			}
			else
			{
				BaseScale = toScale;
			}
		}
		
		EnableSelectionTiles(true);
	}
	
	public void RefreshActionTiles()
	{
		if(selected && !IsDead())
		{
			RefreshMoveTiles();
			RefreshAttackTiles();
			RefreshMineTiles();
			
		}
	}

	/// <summary>
	/// The three refresh methods rebuild one kind of target tile for a selected unit under the same
	/// rules as Select.
	/// </summary>
	public void RefreshMoveTiles()
	{
		if(selected && _moveBehavior != null)
		{
			_moveBehavior.RemoveTiles();
			if(CanMoveThisTurn())
			{
				if(CogGamePhaseController.Instance.HasAp || (_movesThisTurn > 0 && _movesThisTurn < GetAttribute(CogConstants.UnitAttribute.Move)))
				{
					_moveBehavior.aStarIsh(OfficialTile, _movesThisTurn);
				}
			}
		}
	}
	
	public void RefreshAttackTiles()
	{
		if(selected && attackBehavior != null)
		{
			attackBehavior.RemoveTiles();
			if(_attacksThisTurn > 0 && CanAttack && CogGamePhaseController.Instance.HasAp)
			{
				attackBehavior.SetupTargets();
			}
		}
	}
	
	public void RefreshMineTiles()
	{
		if(selected && mineInteractBehavior != null)
		{
			mineInteractBehavior.RemoveTiles();
			if(CanActivateMineThisTurn && CogGamePhaseController.Instance.HasAp)
			{
				mineInteractBehavior.SetupTargets();
			}
		}
	}
	
	/// <summary>
	/// Deselects after an ability. The unit is selected again for the local player unless the
	/// ability came from a helper or it is a replay.
	/// </summary>
	public void UsedActivatedAbility(bool isHelper)
	{
		Dictionary<string,object> notificationInfo = new Dictionary<string, object>();
		notificationInfo["unit"] = this;
		notificationInfo["isHelper"] = isHelper;
		CogNotificationController.Instance.SendNotification("cogActivatedAbilityUsed","unit",this);
		
		SelectedEnd(false);
		
		if(!isHelper && !CogGamePhaseController.Instance.InPlayback && CogGamePhaseController.Instance.IsLocalPlayersTurn())
		{
			Select(false);
		}
	}
	#endregion
	
	#region MOVEMENT
	
	/// <summary>
	/// Starts a move to destination and returns how long it will take in seconds, or 0 when already
	/// there. It records the action, spends movement, sets OfficialTile at once and starts the
	/// animation for the movement type.
	/// </summary>
	public virtual float MoveToTile(Vector2 destination, int distance)
	{
		if(destination == OfficialTile)
		{
			return 0;
		}
		
		// Saved so that a unit landing on a hidden enemy can be sent back along the same distance.
		_locatedStealthInfo.lastDestination = OfficialTile;
		_locatedStealthInfo.lastDistance = distance;
		_locatedStealthInfo.tileHasStealthUnit = false;
		
		// A move with the full budget still unspent counts as new, and any other move as a
		// continuation. PerformAction runs before the deduction, so it sees the budget as it was
		// before this move.
		lastAction = _movesThisTurn == GetAttribute(CogConstants.UnitAttribute.Move) ? "cogUnitActionNewMove" : "cogUnitActionContinueMove";
		PerformAction();
		
		_movesThisTurn -= distance;
		
		// Adds the move to the serialization controller.
		CogCombatSerializationController.Instance.AddAction(new CogSerializableMoveAction(this, destination, distance), false);
		
		float moveTime = 0;
		float animationDelay = 0;
		
		if(CurrentMovementType == CogConstants.MovementType.Fly || CurrentMovementType == CogConstants.MovementType.Walk)
		{
			// The path comes back destination-first, so the last element is the first step.
			waypoints = _moveBehavior.ReconstructPathTo(destination);
			SetImmediateDestination(waypoints[waypoints.Count - 1]);
			// Duration covers the whole path, and EndRunSequence is scheduled for that moment.
			moveTime = ScheduleStopAnim(GetPathLength(waypoints));
		}
		else if(CurrentMovementType == CogConstants.MovementType.Teleport)
		{
			_movementStartTile = visualTile;
			destinationTile = destination;
			moveTime = Teleport();
		}
		else
		{
			SetImmediateDestination(destination);
			UpdateScale();
			
			// Jumps save the shadow state so UpdateJumpPosition can fade it and restore it on
			// landing.
			jumpInfo = new JumpInfo();
			tk2dBaseSprite shadowSprite = _shadow.GetComponent<tk2dBaseSprite>();
			jumpInfo.initialShadowAlpha = shadowSprite.color.a;
			CogUnitBehavior shadowBehavior = _shadow.GetComponent<CogUnitBehavior>();
			jumpInfo.initialShadowScale = shadowBehavior.baseScale;
			jumpInfo.initialUnitZ = CogTransform.localPosition.z;
			
			// Jumps always last one second, matching UpdateJumpPosition.
			moveTime = 1.0f;
			animationDelay = PlayJumpAnimation();
		}
		
		// Teleports and jumps skip the tiles in between, so the check for a hidden unit happens at
		// the destination before moving.
		if(CurrentMovementType != CogConstants.MovementType.Fly
			&& CurrentMovementType != CogConstants.MovementType.Walk
			&& CogCombatUtil.OccupiedGroundTiles(this, false, true, false).Contains(destination))
		{
			_locatedStealthInfo.tileHasStealthUnit = true;
		}
		
		// Claimed before the animation, so the map node already points at the unit while it
		// travels.
		OfficialTile = destination;
		
		moving = true;
		movementSequenceEnded = false;
		
		if(movementAudio != null)
		{
			CogSoundController.PlaySound(movementAudio, 1f);
		}
		else
		{
			Debug.LogWarning("UNIT NEEDS MOVEMENT AUDIO SOURCE");
		}
		
		EnableSelectionTiles(false);
		
		// The movement clock starts after any jump wind-up, less 0.15 s.
		_movementStartTime = Time.realtimeSinceStartup + animationDelay - 0.15f;
		
		// The bounce back is scheduled for when a teleport would have finished.
		if(_locatedStealthInfo.tileHasStealthUnit)
		{
			Invoke("TeleportedOntoStealthUnit", TeleportTotalMovementTime);
		}
		
		return moveTime;
	}
	
	/// <summary>
	/// Runs a teleport on timers: start effect now, tile switch and end effect at
	/// TeleportChangeTileTime, stop just before the total and EndRunSequence at the total. With the
	/// defaults that is 2.0 s, 3.4 s and 3.5 s.
	/// </summary>
	private float Teleport()
	{
		PlayTeleportEffect(true);
		Invoke("TeleportChangeTile", TeleportChangeTileTime);
		Invoke("PlayTeleportEffectEnd", TeleportChangeTileTime);
		Invoke("StopMovement", TeleportTotalMovementTime - 0.1f);
		Invoke("EndRunSequence", TeleportTotalMovementTime);
		return TeleportTotalMovementTime;
	}
	
	protected void TeleportChangeTile()
	{
		// Notifications go first because they compare visualTile with destinationTile before
		// visualTile jumps.
		DispatchTileNotifications();
		visualTile = OfficialTile;
		UpdateStandingPosition();
	}
	
	/// <summary>
	/// Finds the hidden unit at the landing tile, moves back to the saved start with the saved
	/// distance, and reveals the hidden unit 2 s later.
	/// </summary>
	protected void TeleportedOntoStealthUnit()
	{
		_locatedStealthInfo.stealthedUnit = CogCombatUtil.GetUnitOccupyingSpace(OfficialTile, this);
		MoveToTile(_locatedStealthInfo.lastDestination, _locatedStealthInfo.lastDistance);
		Invoke("RevealStealthedUnit", 2.0f);
	}
	
	private void PlayTeleportEffectEnd()
	{
		PlayTeleportEffect(false);
	}
	
	private void PlayTeleportEffect(bool starting)
	{
		if(starting)
		{
			BuildEffect("Effects/TeleportStart", false);
		}
		else
		{
			BuildEffect("Effects/TeleportEnd", false);
		}
	}
	
	/// <summary>
	/// Pushes the unit in a straight line to destination at fixed knockback speed. Update walks it
	/// along the waypoints, and StopMovement handles what follows.
	/// </summary>
	public virtual void KnockbackToTile(CogAttackInfo aInfo, Vector2 destination)
	{
		// A knockback onto the current tile still runs the sequence but is marked as not moving
		// the unit.
		if(destination == GetTile())
		{
			aInfo.KnockbackInfo.KnockbackMoveUnit = false;
		}
		
		waypoints.Clear();
		waypoints = GetKnockbackWaypoints(destination);
		_movementStartTime = Time.realtimeSinceStartup;
		_movementStartTile = visualTile;
		// The first step is the last element of the destination-first list.
		destinationTile = waypoints[waypoints.Count - 1];
		OfficialTile = destination;
		
		moving = true;
		_knockedBack = true;
		movementSequenceEnded = false;
		
		// The unit is deselected and its tiles hidden while it is pushed.
		SelectedEnd(true, false);
		EnableSelectionTiles(false);
		
		if(!string.IsNullOrEmpty(aInfo.KnockbackEffect))
		{
			GameObject effect = CogCombatUtil.ApplyEffect(this, aInfo.KnockbackEffect, null, null, true);
			CogScaleTransformBehavior effectScale = effect.GetComponent<CogScaleTransformBehavior>();
			if(effectScale != null)
			{
				// The knockback effect copies the unit's scale, including facing.
				effectScale.SetLocalScale(scaleBehavior.GetLocalScale());
			}
			else
			{
				Debug.Log("No Scale Behavior found while applying effect to " + effect);
			}
		}
	}
	
	/// <summary>
	/// Builds the straight row or column of tiles from the unit to destination, without the current
	/// tile, in destination-first order. For example, from (2,3) to (5,3) it gives (5,3), (4,3),
	/// (3,3), and to (0,3) it gives (0,3), (1,3).
	/// </summary>
	protected List<Vector2> GetKnockbackWaypoints(Vector2 destination)
	{
		List<Vector2> output = new List<Vector2>();
		Vector2 current = GetTile();
		
		// Tiles in the same row walk along x, and any other destination walks along y at
		// destination.x.
		if(destination.y == current.y)
		{
			for(int x = (int)Mathf.Min(destination.x, current.x); x <= (int)Mathf.Max(destination.x, current.x); x++)
			{
				Vector2 tile = new Vector2(x, destination.y);
				if(tile != current)
				{
					output.Add(tile);
				}
			}
		}
		else
		{
			for(int y = (int)Mathf.Min(destination.y, current.y); y <= (int)Mathf.Max(destination.y, current.y); y++)
			{
				Vector2 tile = new Vector2(destination.x, y);
				if(tile != current)
				{
					output.Add(tile);
				}
			}
		}
		
		// Destination equals the current tile, so it becomes the only waypoint.
		if(output.Count == 0)
		{
			output.Add(destination);
		}
		
		// Ascending loops put the far tile last, so moving towards higher coordinates reverses the
		// list to keep the far tile first.
		if(destination.x > current.x || destination.y > current.y)
		{
			output.Reverse();
		}
		
		return output;
	}
	#endregion
	
	#region ICogEffectableUnit
	
	public bool HasCondition(string conditionKey)
	{
		foreach(CogUnitCondition condition in _unitConditions)
		{
			if(condition.ConditionKey == conditionKey)
			{
				return true;
			}
		}
		return false;
	}
	
	public void AddUnitCondition(CogUnitCondition unitCondition)
	{
		AddUnitCondition(unitCondition,null,null);
	}
	
	/// <summary>
	/// Attaches a condition with optional saved data, parents it under the unit and lets it take
	/// effect. A duplicate is warned about but still added.
	/// </summary>
	public void AddUnitCondition(CogUnitCondition unitCondition, long[] intData, List<List<object>> stateData)
	{
		if(_unitConditions.Contains(unitCondition))
		{
			Debug.LogWarning("Adding same condition [" + unitCondition.ConditionKey + "#"
				+ unitCondition.ConditionInstanceID	+ "] to unit #" + UnitInstanceId + " multiple times");
		}
		else
		{
			Debug.Log("Adding condition [" + unitCondition.ConditionKey + "#"
				+ unitCondition.ConditionInstanceID
				+ "] to unit #" + UnitInstanceId + " source: " + unitCondition.BuffSourceId);
		}
		
		unitCondition.SetIntData(intData);
		unitCondition.StateData = stateData;
		unitCondition.transform.parent = CogTransform;
		_unitConditions.Add(unitCondition);
		unitCondition.OnEffectComesIntoPlay(this);

		// Attack-count effects also change the current turn's remaining attacks at once. For
		// example, 1 attack with a multiplicative 2 gives 2.
		foreach (var cond in unitCondition.ConditionEffects)
		{
			CogUnitAttributeChangingEffect e = cond as CogUnitAttributeChangingEffect;
			if(e != null && e.attribute == CogConstants.UnitAttribute.NumberOfAttacks)
			{
				switch(e.modifierType)
				{
					case CogAttributeModifier.ModifierType.Additive:
						_attacksThisTurn += (int)e.amount;
						break;
					case CogAttributeModifier.ModifierType.Subtractive:
						_attacksThisTurn -= (int)e.amount;
						break;
					case CogAttributeModifier.ModifierType.Multiplicative:
						_attacksThisTurn = (int)(_attacksThisTurn * e.amount);
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// Removes the first condition with the key, or every one when allConditionsOfKey is set.
	/// Matches are collected first because removal changes the list being searched.
	/// </summary>
	public void RemoveUnitCondition(string conditionKey, bool allConditionsOfKey = false)
	{
		List<CogUnitCondition> removeSelection = new List<CogUnitCondition>();
		foreach(CogUnitCondition condition in _unitConditions)
		{
			if(condition.ConditionKey == conditionKey)
			{
				removeSelection.Add(condition);
				if(!allConditionsOfKey)
				{
					break;
				}
			}
		}
		
		foreach(CogUnitCondition condition in removeSelection)
		{
			RemoveUnitCondition(condition);
		}
	}
	
	public void RemoveUnitCondition(CogUnitCondition unitCondition)
	{
		Debug.Log ("Remove " + unitCondition + " " + unitCondition.BuffSourceId + "  " + this);
		if(_unitConditions != null && _unitConditions.Contains(unitCondition))
		{
			_unitConditions.Remove(unitCondition);
		}
		// The condition is told it leaves play even when the unit's list is already gone or did
		// not hold it.
		unitCondition.OnEffectLeavesPlay();
	}
	#endregion
	
	#region FIGHT
	
	/// <summary>
	/// Spends the mine interaction for this turn and clears mine tiles through PerformAction.
	/// </summary>
	public virtual void ActivatedMine()
	{
		CanActivateMineThisTurn = false;
		lastAction = "cogUnitActionInteract";
		PerformAction();
	}
	
	/// <summary>
	/// Never drops below zero.
	/// </summary>
	public void UseAttack()
	{
		if(_attacksThisTurn > 0)
		{
			_attacksThisTurn --;
		}
	}
	
	public void SetAttacksRemaining(int attacks)
	{
		_attacksThisTurn = attacks;
	}
	
	public void IncrementAttacksRemaining(int increment)
	{
		_attacksThisTurn += increment;
	}

	/// <summary>
	/// Rushes onto the tile in front of target as an attack move and returns the unit's Damage
	/// attribute. It uses knockback-style fixed speed and spends one attack.
	/// </summary>
	public virtual int ChargeToTile(Vector2 destination, CogUnitController target)
	{
		SelectedEnd(true);
		EnableSelectionTiles(false);
		
		waypoints.Clear();
		waypoints.Add(destination);
		_movementStartTime = Time.realtimeSinceStartup;
		_movementStartTile = this.visualTile;
		destinationTile = destination;
		OfficialTile = destination;
		
		moving = true;
		
		_charge = true;
		
		movementSequenceEnded = false;
		
		// Direction is worked out from the new tile. An attack from behind turns the unit for the
		// charge, and StopChargeAnimation turns it back.
		attackingDirection = CogCombatUtil.AttackingDirection(OfficialTile, target.OfficialTile, this.ControllingPlayer.number);
			
		if(attackingDirection == CogConstants.AttackDirection.Back)
		{					
				ChangeUnitFacingDirection();
		}
		
		lastAction = "cogUnitActionAttack";
		
		UseAttack();
		
		// Saved as a zero-distance move, so no movement points are spent.
		CogCombatSerializationController.Instance.AddAction(new CogSerializableMoveAction(this, destination, 0), false);
		
		int damage = GetAttribute(CogConstants.UnitAttribute.Damage);
		return damage;	
	}
	
	/// <summary>
	/// Lifts the unit, glides it to destination and sets it down again. Ground units rise until
	/// UpdateHeight reaches _maxHeight, glide, then StopMovement makes them descend. Flyers only
	/// glide.
	/// </summary>
	public void FloatToTile(Vector2 destination, float upDownDuration, float moveDuration)
	{
		if(destination == OfficialTile)
		{
			return;
		}
		
		MonoBehaviour.print("Floating to " + destination);
		
		SelectedEnd(true, false);
		EnableSelectionTiles(false);
		
		float distance = Vector2.Distance(CogMapController.Instance.GetPositionForEntry(OfficialTile, 10),
			CogMapController.Instance.GetPositionForEntry(destination, 10));
		// A per-tick speed override derived from the glide time, used by GetTotalRunTime.
		tempSpeed = distance / (moveDuration * 60);
		
		waypoints.Clear();
		waypoints.Add(destination);
		_movementStartTile = visualTile;
		destinationTile = destination;
		OfficialTile = destination;
		
		_manipulate = true;
		moving = true;
		movementSequenceEnded = false;
		
		if(!IsFlying())
		{
			_modifyHeight = true;
		}
		
		_maxHeight = 50 * CogCommonController.deviceScale;
		// Per-tick rise that reaches the ceiling in upDownDuration seconds at 60 ticks per second.
		// With a 50 ceiling and 0.5 s, that is 50/30 ≈ 1.67 per tick.
		_heightDelta = _maxHeight / (upDownDuration * 60);
		
		if(!IsBaseScale())
		{
			float toScale = UnitData.BaseScale;
			HOTween.To(this, UnitData.SelectedScaleDuration, "BaseScale", toScale);
		}
	}
	
	/// <summary>
	/// Starts a rise or fall in place through UpdateHeight, with the same per-tick rate rule as
	/// FloatToTile.
	/// </summary>
	public void Hover(float duration, bool goingUp)
	{
		moving = true;
		_modifyHeight = true;
		_heightDelta = _maxHeight / (duration * 60);
		if(!goingUp)
		{
			_heightDelta *= -1;
		}
		
		_maxHeight = 50 * CogCommonController.deviceScale;
		
		if(!IsBaseScale())
		{
			float toScale = UnitData.BaseScale;
			HOTween.To(this, UnitData.SelectedScaleDuration, "BaseScale", toScale);
		}
	}
	
	/// <summary>
	/// Turns the unit back 0.5 s after a charge from behind.
	/// </summary>
	protected virtual void StopChargeAnimation()
	{
		if(attackingDirection == CogConstants.AttackDirection.Back)
		{
			Invoke("ChangeUnitFacingDirection", 0.5f);
		}
	}
	
	/// <summary>
	/// Schedules EndRunSequence for when a walk of pathLength ends and returns that time.
	/// </summary>
	protected virtual float ScheduleStopAnim(float pathLength)
	{
		float totalTime = GetTotalRunTime(pathLength);
		tempSpeed = RunSpeed;
		Invoke("EndRunSequence", totalTime);
		return totalTime;
	}
	
	/// <summary>
	/// Seconds needed to cover pathLength: length ÷ speed ÷ 64. Knockbacks and charges use speed 8.
	/// For example, 128 units at speed 2 takes 1 s, and at knockback speed 0.25 s.
	/// </summary>
	protected float GetTotalRunTime(float pathLength)
	{
		float speed;
		if(_knockedBack || _charge)
		{
			speed = 8;
		}
		else
		{
			speed = tempSpeed > 0 ? tempSpeed : RunSpeed;
		}
		return pathLength / speed / GLOBAL_SPEED_MODIFIER;
	}
	
	/// <summary>
	/// Sums world distances from the current tile through the waypoints, walking the list from its
	/// end because it is stored destination-first.
	/// </summary>
	private float GetPathLength(List<Vector2> path)
	{
		float length = 0;
		Vector3 next;
		Vector3 previous = GetPositionFromMapForTile(GetTile());
		for(int i = path.Count - 1; i >= 0; i--)
		{
			next = GetPositionFromMapForTile(path[i]);
			length += Vector3.Distance(previous, next);
			previous = next;
		}
		return length;
	}
	
	private float GetDistanceBetween(Vector2 from, Vector2 to)
	{
		return Vector3.Distance(GetPositionFromMapForTile(from), GetPositionFromMapForTile(to));
	}
	
	/// <summary>
	/// Distance from the sprite's current position to the last waypoint, plus each segment between
	/// waypoints in index order.
	/// </summary>
	private float GetPixelsInPath(List<Vector2> path)
	{
		float pixels = 0;
		Vector3 current = scaleBehavior.GetPosition();
		Vector3 first = GetPositionFromMapForTile(path[path.Count - 1]);
		pixels += Vector3.Distance(current, first);
		for(int i = 0; i < path.Count - 1; i++)
		{
			Vector3 from = GetPositionFromMapForTile(path[i]);
			Vector3 to = GetPositionFromMapForTile(path[i + 1]);
			pixels += Vector3.Distance(from, to);
		}
		return pixels;
	}
	
	/// <summary>
	/// Starts one walking step from visualTile to destination. The unit turns towards the step's x
	/// direction unless it is being knocked back. Vertical steps keep the current facing.
	/// </summary>
	private void SetImmediateDestination(Vector2 destination)
	{
		_movementStartTime = Time.realtimeSinceStartup;
		_movementStartTile = visualTile;
		destinationTile = destination;
		
		if(!_knockedBack)
		{
			if(destinationTile.x < visualTile.x)
			{
				_unitFacing = CogConstants.Facing.Left;
			}
			else if(destinationTile.x > visualTile.x)
			{
				_unitFacing = CogConstants.Facing.Right;
			}
		}
	}
	
	public virtual void ChangeToMovementType(CogConstants.MovementType movementType, bool changeAtlas = true, string effectToAdd = "")
	{
		if(CurrentMovementType == movementType)
		{
			return;
		}
		
		// Deselection happens before the change so target tiles from the old movement type are
		// removed.
		SelectedEnd();
		CurrentMovementType = movementType;
	}
	
	/// <summary>
	/// Abilities are matched by the card id of their data.
	/// </summary>
	public bool HasAbility(string abilityID)
	{
		foreach(GameObject abilityObject in _currentAbilities)
		{
			CogAbility ability = abilityObject.GetComponent<CogAbility>();
			if(ability.AbilityData.CardID == abilityID)
			{
				return true;
			}
		}
		return false;
	}
	
	public CogAbility GetAbility(string abilityID)
	{
		foreach(GameObject abilityObject in _currentAbilities)
		{
			CogAbility ability = abilityObject.GetComponent<CogAbility>();
			if(ability.AbilityData.CardID == abilityID)
			{
				return ability;
			}
		}
		Debug.LogError("Could Not find ability: " + abilityID);
		return null;
	}
	
	/// <summary>
	/// Returns the first Enhancement or NegativeEnhancement ability, or null.
	/// </summary>
	public virtual CogAbility GetEnhancementAbility()
	{
		foreach(GameObject abilityObject in _currentAbilities)
		{
			CogAbility ability = abilityObject.GetComponent<CogAbility>();
			if(ability.type == CogAbility.AbilityType.Enhancement || ability.type == CogAbility.AbilityType.NegativeEnhancement)
			{
				return ability;
			}
		}
		return null;
	}
	
	public CogAbility GetActivatedAbility()
	{
		foreach(GameObject abilityObject in _currentAbilities)
		{
			CogAbility ability = abilityObject.GetComponent<CogAbility>();
			if(ability is CogUnitActivatedAbility)
			{
				return ability;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Starts targeting for the first activated ability. It returns false without side effects when
	/// there is none, AP is short, or it is inactive or already used this turn.
	/// </summary>
	public bool UseActivatedAbility()
	{
		CogAbility ability = GetActivatedAbility();
		if(ability == null)
		{
			return false;
		}
		
		if(!CogGamePhaseController.Instance.HasAvailableActionPoints(ability.AbilityData.DeployCostAP))
		{
			return false;
		}
		
		if(ability.IsActive && _canActivateAbilityThisTurn)
		{
			if(_moveBehavior != null)
			{
				_moveBehavior.RemoveTiles();
			}
			if(attackBehavior != null)
			{
				attackBehavior.RemoveTiles();
			}
			if(mineInteractBehavior != null)
			{
				mineInteractBehavior.RemoveTiles();
			}
			
			Dictionary<string,object> notificationInfo = new Dictionary<string, object>();
			notificationInfo.Add("ability", ability);
			notificationInfo.Add("unit", this);
			// Other units listen for this and switch their selection tiles off while targeting is
			// set up.
			CogNotificationController.Instance.SendNotification("cogActivatedAbilitySetup", notificationInfo);
			
			CogAbilityTargeter targeter = ((CogActivatedAbility)ability).GetPrimaryTargeter();
			targeter.SetupAsAbility(this, ability, true);
			return true;
		}
		
		return false;
	}
	
	public CogAbility ApplyAbility(CogAbilityData abilityData, CogUnitController source)
	{
		if(abilityData == null)
		{
			Debug.LogWarning("Can not apply ability with null abilityData!");
			return null;
		}
		
		GameObject abilityObject = CogAssetController.LoadGameLogicPrefab(abilityData);
		if(abilityObject == null)
		{
			Debug.LogWarning("Can not apply ability. Failed to load prefab '" + abilityData.FilePath + "'");
			return null;
		}
		
		return ApplyAbility(abilityData, abilityObject, source);
	}
	
	/// <summary>
	/// Registers the ability object with the unit before setup, so CleanUp and
	/// OnGameObjectDestroyed can find it, then parents it under the unit.
	/// </summary>
	public CogAbility ApplyAbility(CogAbilityData abilityData, GameObject abilityObject, CogUnitController source)
	{
		if(abilityObject == null)
		{
			Debug.Log("[WARN] Apply Ability is trying to apply a null ability GameObject. On Unit: " + source);
			return null;
		}
		
		_currentAbilities.Add(abilityObject);
		
		CogAbility ability = abilityObject.GetComponent<CogAbility>();
		ability.SetSource(source);
		ability.AbilityData = abilityData;
		ability.SetupAbility(this);
		
		abilityObject.transform.parent = CogTransform;
		
		return ability;
	}
	
	public void RemoveAbility(CogAbility ability)
	{
		_currentAbilities.Remove(ability.gameObject);
		CogUtil.DestroyWithNotification(ability.gameObject, true);
	}
	
	/// <summary>
	/// Spends an attack, fills in damage and damage type from this unit, records the attack and
	/// returns the same info object.
	/// </summary>
	public virtual CogAttackInfo Attack(CogAttackInfo attackInfo)
	{
		UseAttack();
		
		lastAction = "cogUnitActionAttack";
		
		// Non-action attacks leave target tiles and action notifications alone.
		if(!attackInfo.IsNonAction)
		{
			PerformAction();
		}
		
		int damage = GetAttribute(CogConstants.UnitAttribute.Damage);
		
		attackInfo.Damage = damage;
		attackInfo.DamageType = this.UnitData.DamageType;
        attackInfo.HitDelay = 0;
        
		CogCombatSerializationController.Instance.AddAction(new CogSerializableAttackAction(this, attackInfo.Defender, attackInfo.IsCrit, damage), false);
		
		CogBattleLogController.AddAttackMessage(attackInfo);

		return attackInfo;
	}
	
	/// <summary>
	/// Coroutine that waits delay seconds, then creates the projectile prefab and fires every
	/// projectile behaviour inside it at target.
	/// </summary>
	public IEnumerator LaunchWeaponProjectile(float delay, CogConstants.WeaponProjectileInfo projectileInfo, CogUnitController target)
	{
		yield return new WaitForSeconds(delay);
		var prefab = CogAssetController.LoadResource(projectileInfo.effectPrefab, string.Empty, true);
		if(prefab == null)
		{
			MonoBehaviour.print("[ERROR] Could not load projectilePrefab at URL: " + projectileInfo.effectPrefab);
		}
		else
		{
			var projectilePrefab = (GameObject)GameObject.Instantiate(prefab);

			var projectiles = projectilePrefab.GetComponentsInChildren<CogProjectileBehavior>();
			foreach (var projectile in projectiles)
			{
				projectile.FireProjectile(this, (CogConstants.ProjectileInfo)projectileInfo, target);
			}
		}
	}

	/// <summary>
	/// Applies an incoming attack and returns the damage dealt. Damage is the attack's full damage
	/// minus Defense (unless defence is ignored), floored at zero. Visible results are delayed by
	/// the attack's hit delay: hit animation, death, deflection cleanup and damage notification.
	/// </summary>
	public virtual int Defend(CogAttackInfo attackInfo)
	{
		// Untargetable units take nothing and nothing happens.
		if (!_canBeAttacked)
		{
			return 0;
		}
		
		if(!_deflectingAttack)
		{
			Invoke("AnimateHit", attackInfo.Attacker != null? attackInfo.HitDelay : 0f);
		}
		
		// Stored for the delayed AnimateHit, Die, SendDamageNotification and knockback handling.
		_attackInfo = attackInfo;
		
		Dictionary<string,object> notificationInfo = new Dictionary<string, object>();
		notificationInfo.Add("attackInfo",_attackInfo);
		notificationInfo.Add("target",this);
		
		CogNotificationController.Instance.SendNotification("cogUnitDefendingAttack",notificationInfo);

		CogUnitController attacker = attackInfo.Attacker;
		bool ignoreDefense = attackInfo.IgnoreDefense;
		int damage = attackInfo.GetFullDamage();
		
		if(attacker != null)
		{
			enemyAttackType = attacker.AttackType;
		}
	
		if(!_deflectingAttack)
		{
			// A unit already moving is not knocked back again.
			if(!moving)
			{
				_knockedBack = attackInfo.KnockbackInfo.DoKnockback;
			}
			
			int defense = 0;
			
			if(ignoreDefense)
			{
				if(attacker != null)
				{
					MonoBehaviour.print("Ignoring defense: " + attacker.name);
				}
			}
			else
			{
				defense = GetAttribute(CogConstants.UnitAttribute.Defense);
			}
			
			// For example, 5 damage against 2 defence deals 3, and 1 against 3 deals 0.
			AppliedDamage = damage - defense;
			
			if(AppliedDamage < 0)
			{
				AppliedDamage = 0;
			}
			
			SetCurrentHitPoints(hitPoints - AppliedDamage);
			
		}

		if(attacker != null)
		{
			// The attack direction is only recorded while standing still.
			if(!moving)
			{
				attackedDirection = CogCombatUtil.AttackingDirection(attacker.OfficialTile, OfficialTile, attacker.ControllingPlayer.number);
			}
		}
		
		if(_deflectingAttack)
		{
			Invoke("DeflectedAttack", attacker != null ? attackInfo.HitDelay : 0f);
		}
		
		// Death waits for the hit delay so the hit lands first.
		if(hitPoints <= 0)
		{
			Invoke("Die",attacker != null ? attackInfo.HitDelay : 0f);
		}
		
		if(_attackInfo.SendDamageNotifiation)
		{
			Invoke("SendDamageNotification",attackInfo.Attacker != null ? attackInfo.HitDelay : 0f);
		}
		
		attackInfo.AppliedDamage = AppliedDamage;
		CogBattleLogController.AddDamageMessage(attackInfo);

		return AppliedDamage;
	}
	
	private void SendDamageNotification()
	{
		Dictionary<string, object> details = new Dictionary<string, object>();
		details.Add("attacker", _attackInfo.Attacker);
		details.Add("target",this);
		details.Add("attackInfo",_attackInfo);
		CogNotificationController.Instance.SendNotification("cogAfterUnitDoesDamage",details);
	}

	/// <summary>
	/// Heals up to the maximum and shows the amount actually restored. For example, max 10, current
	/// 8 and a heal of 5 restores 2. At full health nothing is shown.
	/// </summary>
	public void Heal(CogUnitController healer, int amount)
	{
		if(hitPoints + amount > GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints))
		{
			amount = GetAttribute(CogConstants.UnitAttribute.MaximumHitPoints) - hitPoints;
		}

		if(amount <= 0)
		{
			return;
		}

		SetCurrentHitPoints(hitPoints + amount);
		
		ShowDamageIndicatior(true,-amount);
		this.AddFloatingCombatText(""+amount,CogConstants.FloatingTextColors.Heal);
		
		CogBattleLogController.AddHealMessage(this, amount);
	}
	
	/// <summary>
	/// Sets hit points directly and shows the signed change as healing text.
	/// </summary>
	private void SetHealth(int amount)
	{
		int diff = amount - hitPoints;
		SetCurrentHitPoints(amount);
		ShowDamageIndicatior(true,diff);
		this.AddFloatingCombatText(""+diff,CogConstants.FloatingTextColors.Heal);
	}

	public CogConstants.AttackDirection GetAttackDirection(CogAttackInfo attackInfo)
	{	
		CogConstants.AttackDirection output = CogCombatUtil.AttackingDirection(OfficialTile,
			attackInfo.Defender.OfficialTile, ControllingPlayer.number);
		
		return output;
	}
	
	/// <summary>
	/// Drops references to an object that was destroyed elsewhere from every list the unit keeps.
	/// Errors are logged instead of thrown so other responders still run.
	/// </summary>
	public void OnGameObjectDestroyed(Dictionary<string,object> notificationData)
	{
		try
		{
			var gObject = (GameObject) notificationData["object"];
			if(_currentAbilities == null)
			{
				Debug.LogError("[ERROR] No Abilities on: " + this);
			}
			if(_currentAbilities != null && _currentAbilities.Contains(gObject))
			{
				_currentAbilities.Remove(gObject);
			}
			if (_currentEffects.Contains(gObject))
			{
				_currentEffects.Remove(gObject);
			}
			if (selectTileObjects.Contains(gObject))
			{
				selectTileObjects.Remove(gObject);
			}
			if (selectNeutralTileObjects.Contains(gObject))
			{
				selectNeutralTileObjects.Remove(gObject);
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Error when handling Unit being destroyed: " + e.Message);
		}
	}
	
	private bool _isDead;
	/// <summary>
	/// Default death with animation, as a kill, with sound and graveyard.
	/// </summary>
	public void Die()
	{
		Die(true, true);
	}
	
	private void SetTransformY(float y)
	{
		Vector3 p = transform.position;
		transform.position = new Vector3(p.x, y, p.z);
	}
	
	/// <summary>
	/// Kills the unit once: stops movement, zeroes hit points, plays sounds, starts the fade-out,
	/// and removes it from play with notifications. unitKilled controls graveyard, battle log,
	/// resource drop and attacker details.
	/// </summary>
	public virtual void Die(bool playAnimation=true, 
	                        bool unitKilled=true,
	                        bool playDefendSound=true, bool addToGraveYard = true)
	{
		if(IsDead())
		{
			return;
		}
		
		_isDead = true;

		// Flying units sink to the ground y over half the fade-out, 1 s with the current
		// constants.
		if(IsFlying())
		{
			float groundY = GetPositionFromMapForTile(Gridspace, false).y;
			StartCoroutine(CogUtil.TweenFloat(SetTransformY, transform.position.y, groundY, FADEOUT_DURATION / 2.0f));
		}
		
		// The float flag is cleared before StopMovement so it does not start a descent.
		moving = false;
		_manipulate = false;
		StopMovement ();

		SetCurrentHitPoints(0);
		//Play A Death Sound
		AudioClip[] soundEffects = null;
		if(playDefendSound)
		{
			PlayDefendSound();
		}
		
		switch(UnitData.Race)
		{
			case CogConstants.Race.Dwarf:
					soundEffects = CogSoundController.Instance.dwarfDeath;
					break;
			case CogConstants.Race.Elf:
					soundEffects = CogSoundController.Instance.elfDeath;
					break;
		}
		
		soundEffects = CogSoundController.Instance.genericDeath;
		
		if(soundEffects != null && playDefendSound)
		{
			CogSoundController.PlaySound(soundEffects);
		}
		
		StartCoroutine(Kill(playAnimation,attackedDirection));
		
		EnableSelectionTiles(false);
		UnitLeavingPlay();

		Dictionary<string, object> notificationData = new Dictionary<string, object>();
		notificationData["unit"] = this;
		// The attacker is reported only for kills caused by an attack.
		if (unitKilled && _attackInfo != null)
		{
			notificationData["attacker"] = _attackInfo.Attacker;
			notificationData["attackInfo"] = _attackInfo;
		}
		CogNotificationController.Instance.SendNotification("cogUnitDestroyed", notificationData);

		if(unitKilled)
		{
			// Skipping the graveyard is one-shot: the flag is cleared when used.
			if(SkipGraveYardOnDeath)
			{
				SkipGraveYardOnDeath = false;
			}
			else if(addToGraveYard)
			{
				AddToGraveyard();
			}
			CogBattleLogController.AddDeathMessage(this);
		}
		
		// Shrines and totems never drop resources, and other units drop them 1.5 s after death.
		if(unitKilled && !(this is CogShrineController) && !(this is CogTotemController) && CanDropResource)
		{
			Invoke("DropResourceTiles", 1.5f);
		}
		
		CogCombatController.Instance.RemoveUnit(this);
		
		CogNotificationController.Instance.SendNotification("cogUnitRemovedFromPlay",notificationData);
	}
	
	protected virtual void AddToGraveyard()
	{
		
	}
	
	/// <summary>
	/// Sets the opacity of one effect by the means the effect supports: sprite alpha, bone
	/// animation fade, or material alpha on skinned meshes of its prefab instances. It then
	/// deactivates the effect at exactly 0 and activates it otherwise.
	/// </summary>
	public void UpdateOpacity(GameObject prefab, float opacity)
	{
		if(prefab != null)
		{
			tk2dBaseSprite sprite = prefab.GetComponent<tk2dBaseSprite>();
		
			if(sprite != null)
			{				
				Color resetColor = sprite.color;
				resetColor.a = opacity;
				sprite.color = resetColor;
			}
			else
			{
				BoneAnimation animation = prefab.GetComponent<BoneAnimation>();
				if(animation != null)
				{
					CogUtil.FadeAnimation(animation,opacity);
				}
				else
				{
					CogPrefabBehavior[] pbs = prefab.GetComponents<CogPrefabBehavior>();

					if(pbs != null)
					{
						foreach(var pb in pbs)
						{
							foreach(var instance in pb.GetInstances())
							{
								SkinnedMeshRenderer[] meshes = instance.GetComponentsInChildren<SkinnedMeshRenderer>();
								
								if(meshes != null)
								{
									foreach(var mesh in meshes)
									{
										foreach(Material material in mesh.materials)
										{
											// Plain transparent unlit shaders are swapped for a
											// shader found by name, and the material alpha is then
											// set only when the material uses that shader.
											if(material.shader.name == "Unlit/Transparent" || material.shader.name == "Unlit/Transparent Cutout")
											{
												material.shader = Shader.Find("Renravex/Unlit/Transparent");
											}
											
											if(material.shader.name == "Renravex/Unlit/Transparent")
											{
												material.color = new Color(material.color.r,material.color.g,material.color.b,opacity);
											}
										}
									}
								}
							}	
						}
					}
				}
			}
			
			// This deactivation is what hides effects while dragging.
			bool setActive = opacity != 0;
			prefab.SetActive(setActive);
		}
	}
	
	public void SetEffectOpacity(float opacity)
	{
	    foreach(var effect in _currentEffects)
		{
			UpdateOpacity(effect, opacity);
		}
	}
	
	/// <summary>
	/// Lowers alpha by fadeDelta on sprite effects only. Other effect kinds are unchanged.
	/// </summary>
	public void FadeTheEffects(float fadeDelta)
	{
		foreach(var effect in _currentEffects)
		{
			if(effect != null)
			{
				tk2dBaseSprite sprite = effect.GetComponent<tk2dBaseSprite>();
				if(sprite != null)
				{
					Color resetColor = sprite.color;
					resetColor.a -= fadeDelta;
					sprite.color = resetColor;
				}
			}
		}
	}
	
	/// <summary>
	/// Fades the sprite out over FADEOUT_DURATION, then destroys the object, which runs CleanUp
	/// through OnDestroy.
	/// </summary>
	public virtual IEnumerator Kill(bool animate, CogConstants.AttackDirection attackDirection)
	{
		if(sprite != null)
		{		
			StartCoroutine(CogUtil.TweenFloat(SetUnitOpacity,ColorModifier.a,0,FADEOUT_DURATION,0));
		}
		
		yield return new WaitForSeconds(FADEOUT_DURATION);
	
		Destroy(gameObject);
	}
	
	
	/// <summary>
	/// Destroys abilities, effects and weapon effects, removes selection tiles and unsubscribes
	/// every handler from StartHelper. Errors are logged so teardown continues.
	/// </summary>
	public virtual void CleanUp()
	{
		try
		{
			if(_currentAbilities != null)
			{
				foreach(var ability in _currentAbilities)
				{
					CogUtil.Destroy(ability);
				}
				_currentAbilities.Clear();
			}
			
			foreach(var effect in _currentEffects)
			{
				Destroy(effect);
			}
			
			_currentEffects.Clear();
			
			CleanupWeaponEffects();
			
			EnableSelectionTiles(false);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogAssaultStarted", OnAssaultStarted);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogAssaultReset", OnAssaultRestarted);

			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogPhaseInfoUpdated", OnPhaseUpdated);
				
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogTurnEnded", DisableSelection);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogAssaultReset", OnEndSelected);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogTurnEnded", OnEndSelected);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogDeselectAndDisableUnits", DeselectAndDisable);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogEnableUnits", EnableSelection);

			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogUnitRemovedFromPlay", OnUnitRemovedFromPlay);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogAbilityCanceled",EnableSelection);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogActivatedAbilityUsed",EnableSelection);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogAbilityUsed",EnableSelection);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogActivatedAbilitySetup",DisableSelection);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogRetryModeStarted",OnRetryModeStarted);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogGameObjectDestroyed", OnGameObjectDestroyed);
			
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this,"cogEnemyUnitDoneMoving",RefreshSelection);
		}
		catch(Exception e)
		{
			Debug.LogError("Exception doing unit cleanup: " + e.Message);
		}
	}

	/// <summary>
	/// CleanUp here also covers units destroyed without going through Disassemble.
	/// </summary>
	protected override void OnDestroy()
	{
		CleanUp();
		base.OnDestroy();
	}
	
	#endregion
	
	#region ICogPointableUnit
	public virtual Vector3 GetPositionForHotSpot(string name)
	{
		return scaleBehavior.GetPosition();
	}
	
	/// <summary>
	/// Returns a local offset for a named point. "head" lifts by the data's head offset, and other
	/// names give zero. Units with a Standing component rotate it by their x tilt.
	/// </summary>
	public virtual Vector3 GetOffsetForHotSpot(string name)
	{
		Vector3 output = Vector3.zero;
		
		switch(name)
		{
		case "head":
			output.y = _unitData.headOffset;
			break;
		default:
			break;
		}
		
		CogMap.Standing standing = gameObject.GetComponent<CogMap.Standing>();
		if(standing != null)
		{
			Vector3 euler = transform.eulerAngles;
			output = Quaternion.Euler(euler.x, 0, 0) * output;
		}
		
		return output;
	}
	
	public virtual Transform GetBoneTransform(string bone)
	{
		return scaleBehavior.CogTransform;
	}
	#endregion
	
	#region COG Ownable
    public void HideUnit()
    {
    	SetUnitOpacity(0);
    }
    
    public void ShowUnit()
    {
    	SetUnitOpacity(1);
    }
    
	/// <summary>
	/// Shows the damage indicator above the unit with its card level, or destroys it when show is
	/// false. A zero amount shows for 0.1 s and any other amount for 2 s.
	/// </summary>
	public virtual void ShowDamageIndicatior(bool show, int damage=0)
	{					
		if(show)
		{
			if(_damageIndicator == null)
			{
				_damageIndicator = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource("Gui/UnitDamagedIndicator", string.Empty, true));
			}

			CogDamagedVisualBehavior lockedDamage = _damageIndicator.GetComponent<CogDamagedVisualBehavior>();
			if(damage == 0)
			{
				lockedDamage.Display(this,0,0.1f);
			}
			else
			{
				lockedDamage.Display(this,damage, 2.0f);
			}
			
			CogTextMesh levelText = _damageIndicator.transform.FindChild("LevelObject").FindChild("Level").GetComponent<CogTextMesh>();
			levelText.SetText("" + CardLevel, LocalizationSettings.LanguageFiles.Game);
		}
		else if(_damageIndicator != null)
		{
			UnityEngine.Object.Destroy(_damageIndicator);
			_damageIndicator = null;
		}
	}
	
	public void SetOpacityDefault(float opacity)
	{
		_opacityDefault = opacity;
	}
	#endregion
	
	#region COG OPACITYABLE
	public void UpdateColor()
	{
		UpdateColorAtPosition(scaleBehavior.GetLocalPosition());
	}
	
	protected virtual void UpdateColorAtPosition(Vector2 position)
	{
		CogCommonController.Instance.UpdateColorAtPosition(sprite,position);
	}
	
	/// <summary>
	/// Stores alpha in ColorModifier first, so effects added or undragged later use the same value,
	/// then applies it to the sprite and all effects.
	/// </summary>
	public virtual void SetUnitOpacity(float opacity)
	{
		ColorModifier.a = opacity;
		if(sprite != null)
		{
			sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,opacity);
		}
		
		SetEffectOpacity(opacity);
		
		UpdateColor();
	}
	
	/// <summary>
	/// Exact comparison with the data value, so any tween still in progress counts as not at base
	/// scale.
	/// </summary>
	private bool IsBaseScale()
	{
		return this.BaseScale == UnitData.BaseScale;
	}
	
	public void RestoreColor()
	{
        ColorModifier = new Color(1f, 1f, 1f, _opacityDefault);
        UpdateColor();
	}
	
	/// <summary>
	/// Runs after the hit delay: shows damage and text, starts a pending knockback, and plays hit
	/// effects and sound unless the attack turns animation off.
	/// </summary>
	protected virtual void AnimateHit()
	{	
		ShowDamageIndicatior(true,AppliedDamage);
		AddFloatingCombatText("" + AppliedDamage, CogConstants.FloatingTextColors.Normal);

		// The knockback is started here, not in Defend, so the unit is pushed only after the hit
		// lands.
		if(_knockedBack && !moving)
		{
			KnockbackToTile(_attackInfo, CogCombatController.Instance.GetKnockbackLocation(_attackInfo));
		}
		
		
		if(_attackInfo.PlayAnimation)
		{
			PlayHitEffects();
			
			PlayDefendSound();
		}
	}
	
	protected virtual float PlayJumpAnimation()
	{
		return 0;
	}
	
	
	protected virtual void PlayLandEffects()
	{
		PlayLandEffects(false);
	}

	protected virtual void PlayLandEffects(bool showAnimation)
	{
		if(genericLandEffect != null)
		{
			CogCombatUtil.ApplyEffect(this,genericLandEffect, null);
			
			PlayJumpLandSound();
		}
	}
	
	/// <summary>
	/// Plays the crit impact or the damage type's effect, then the particles for the unit's armour,
	/// then the generic hit when that is turned on.
	/// </summary>
	protected void PlayHitEffects()
	{	
		//Apply Damage Type Particle Effects
		string damageTypeEffect = null;
		if(_attackInfo.IsCrit)
		{
			damageTypeEffect = "Effects/Impact_Crit";
		}
		else
		{	
			damageTypeEffect = CogUtil.GetDescription(_attackInfo.DamageHitEffect);
		}
		
		if(damageTypeEffect != null)
		{
			CogCombatUtil.ApplyEffect(this,damageTypeEffect, null);
		}
		
		string armorTypeEffect = null;
		switch(UnitData.ArmorType)
		{
			case CogConstants.ArmorType.Armor:
				armorTypeEffect = sparkHitParticles;
				break;
			case CogConstants.ArmorType.Bone:
				armorTypeEffect = boneHitParticles;
				break;
			case CogConstants.ArmorType.Stone:
				armorTypeEffect = rockHitParticles;
				break;
			case CogConstants.ArmorType.Wood:
				armorTypeEffect = woodHitParticles;
				break;
		}
		
		if(!string.IsNullOrEmpty(armorTypeEffect))
		{
			CogCombatUtil.ApplyEffect(this,armorTypeEffect, null);
		}
		
		if(this.AlwaysIncludeGenericHit && genericHitEffect != null)
		{
			CogCombatUtil.ApplyEffect(this,genericHitEffect, null);
		}
	}
	
	private void CleanupWeaponEffects()
	{		
		foreach(var effect in _weaponEffects)
		{
			Destroy(effect);
		}
		
		_weaponEffects.Clear();
	}
		
	/// <summary>
	/// Creates the unit's weapon effect, moves it by the data's offset and attaches it to the unit.
	/// Nothing happens without a path or a loaded object.
	/// </summary>
	private void PlayAttackWeaponEffects()
	{
		string weaponEffect = UnitData.WeaponEffectPath;
		if(weaponEffect == null || weaponEffect.Equals(string.Empty))
		{
			return;
		}
		
		GameObject go = (GameObject)GameObject.Instantiate(CogAssetController.LoadResource(weaponEffect, string.Empty, true));
		
		if(go == null)
		{
			return;
		}
		
		_weaponEffects.Add(go);
		
		CogHotSpotFollowBehavior behavior = go.GetComponent<CogHotSpotFollowBehavior>();
		
		Vector3 adjustment = UnitData.WeaponEffectOffset;
		
		behavior.localOffset = new Vector3(behavior.localOffset.x + adjustment.x, behavior.localOffset.y + adjustment.y, behavior.localOffset.z + adjustment.z);
				
		behavior.SetUnit(this,null);
	}
	
	/// <summary>
	/// Flips facing and snaps the unit onto its tile again.
	/// </summary>
	protected void ChangeUnitFacingDirection()
	{
		if(_unitFacing == CogConstants.Facing.Left)
		{
			_unitFacing = CogConstants.Facing.Right;
		}
		else
		{
			_unitFacing = CogConstants.Facing.Left;
		}
		//Make sure we don't accidently go into some weird state
		UpdateStandingPosition();
	}
	
	protected void PlayJumpLandSound()
	{
		if(jumpLandAudio == null)
		{
			return;
		}
		
		CogSoundController.PlaySound(jumpLandAudio,new Vector3(),1f);
	}
	
	protected void PlayAttackSound()   { PlayAttackSound(false); }
	protected void PlayAttackSoundWithCrit(){ PlayAttackSound(true); }
	
	/// <summary>
	/// Plays crit sounds when isCrit is set, then looks up a sound bank by reflection: a public
	/// field on the sound controller named "attack" followed by the attack type's name. A missing
	/// field or empty bank only logs a warning.
	/// </summary>
	protected void PlayAttackSound(bool isCrit)
	{
		if(isCrit)
		{
			AudioClip[] critSounds = CogSoundController.Instance.criticalHit;
			if(critSounds != null && critSounds.Length > 0)
			{
				CogSoundController.PlaySound(critSounds);
			}
		}
		
		string attackName = "attack" + AttackType.ToString();
		
		FieldInfo fi = CogSoundController.Instance.GetType().GetField(attackName);
		
		if(fi != null)
		{
			AudioClip[] attackSounds = (AudioClip[])fi.GetValue(CogSoundController.Instance);
			
			if(attackSounds != null && attackSounds.Length > 0)
			{
				CogSoundController.PlaySound(attackSounds);
			}
			else
			{
				Debug.LogWarning("No attack sounds are set for '" + attackName + "'");
			}
		}
		else
		{
			Debug.LogWarning("No sound banks defined for " + attackName);
		}
	}
	
	protected void PlayDefendSound()
	{
		// Bank name joins the attacker's type and this unit's armour, in the form
		// "attackImpact<type>Vs<armor>". enemyAttackType comes from the last Defend.
		string soundBank = "attackImpact" + enemyAttackType.ToString() + "Vs" + UnitData.ArmorType.ToString();
		
		FieldInfo fi = CogSoundController.Instance.GetType().GetField(soundBank);
		
		if(fi != null)
		{
			AudioClip[] impactSounds = (AudioClip[])fi.GetValue(CogSoundController.Instance);
			if(impactSounds != null && impactSounds.Length > 0)
			{
				CogSoundController.PlaySound(impactSounds);
			}
			else
			{
				Debug.LogWarning("No defend sounds are set for '" + soundBank + "'");
			}
		}
		else
		{
			Debug.LogWarning("No sound banks defined for " + soundBank);
		}
	}
	
 	/// <summary>
 	/// Picks the movement clip for the movement type, and any unlisted type uses the walking clip.
 	/// </summary>
 	protected void SetMovementAudio()
	{
		if(movementAudio != null)
		{		
			switch(CurrentMovementType)
			{
				case CogConstants.MovementType.Walk:
					movementAudio.clip = walkingAudio;
					break;
				case CogConstants.MovementType.Fly:
					movementAudio.clip = flyingAudio;
					break;
				case CogConstants.MovementType.Teleport:
					movementAudio.clip = teleportAudio;
					break;
				// Jump sounds play once instead of looping.
				case CogConstants.MovementType.Jump:
					movementAudio.clip = jumpAudio;
					movementAudio.loop = false;
					break;
				default:
					movementAudio.clip = walkingAudio;
					break;
			}
		}
	}
	
	public void SetAssaultPhaseFromAbility()
	{
		//Refresh 
		ResetActions();
	}
	
	public void UnitLeavingPlay()
	{
		Dictionary<string,object> notificationInfo = new Dictionary<string, object>();
		notificationInfo.Add("unit", this);
		CogNotificationController.Instance.SendNotification("cogUnitLeavingPlay",notificationInfo);
	}
	#endregion
	
	#region ICogStealAbilityTarget

	/// <summary>
	/// Called after the hit delay of a deflected attack. It removes every Deflect condition, using
	/// a copy because removal changes the list.
	/// </summary>
	private void DeflectedAttack()
	{
		List<CogUnitCondition> removeConditions = new List<CogUnitCondition>();
		removeConditions.AddRange(this.UnitConditions);
		foreach(var condition in removeConditions)
		{
			if(condition.ConditionKey == "Deflect")
			{
				RemoveUnitCondition(condition);
			}
		}
	}
	#endregion
	
	#region SCaling
	
	/// <summary>
	/// Product of every scale multiplier, 1 when there are none.
	/// </summary>
	protected virtual float GetBaseScaleMultiplier()
	{
		float output = 1;
		foreach(var offset in _scaleMultipliers)
		{
			output *= offset.GetSingleOffset();
		}
		
		return output;
	}
	#endregion
	
	#region Offset
	
	/// <summary>
	/// Offsets may be added more than once here, unlike scale multipliers.
	/// </summary>
	public void Add(CogUnitOffset offset)
	{
		_offsets.Add (offset);
	}

	public void AddScaleMultiplier(CogUnitOffset offset)
	{
		if(!_scaleMultipliers.Contains(offset))
		{
			_scaleMultipliers.Add (offset);
		}
	}

	public void Remove(CogUnitOffset offset)
	{
		if(offset == null)
		{
			return;
		}
		
		_offsets.Remove(offset);
	}

	public void RemoveScaleMultiplier(CogUnitOffset offset)
	{
		if(offset == null || !_scaleMultipliers.Contains(offset))
		{
			return;
		}
		
		_scaleMultipliers.Remove(offset);
	}

	/// <summary>
	/// Sum of all registered offsets. GetPositionFromMapForTile adds it when offsets are requested.
	/// </summary>
	public Vector3 GetOffset()
	{
		if(_offsets.Count == 0)
		{
			return Vector3.zero;
		}
		
		Vector3 output;
		output = new Vector3();
		foreach(var offset in _offsets)
		{
			output += offset.GetOffset();
		}
		return output;
	}
	#endregion
	
	public override string ToString()
	{
		if(_unitData != null)
		{
			return base.ToString() + " CardID:" + _unitData.CardID + " DB:" + _unitData.id + "  Tile:" + GetTile();
		}
		else
		{
			Debug.LogWarning("No unitData: " + base.ToString());
			return base.ToString();
		}
	}
	
	private void DropResourceTiles()
	{
		foreach(var location in GetOccupiedTiles())
		{
			DropResourceTile(location);
		}
	}
	
	/// <summary>
	/// Drops gems by the unit's total deploy cost: 6 or more gives 2, 3 to 5 gives 1, and less
	/// gives none.
	/// </summary>
	private void DropResourceTile(Vector2 location)
	{
		CogResourceTile resourceTile = CogUtil.GetResourceTileObject();
		
		int amount;
		
		if(UnitData.TotalDeployCost >= 6)
		{
			amount = 2;
		}
		else if(UnitData.TotalDeployCost >=3)
		{
			amount = 1;
		}
		else
		{
			return;
		}
		
		resourceTile.SetupResourceTile(ControllingPlayer
			, location
			, CogUtil.GetMainResourceType(UnitData.Faction)
			, amount);
		Debug.Log("<<<< Resource Dropped - +" + amount + " " + CogUtil.GetMainResourceType(UnitData.Faction) + " gem!");
		
		CogMapController.Instance.resourceTiles.Add(resourceTile);
	}
	
	public CogConstants.AttackType AttackType 
	{
		get
		{
			return UnitData.AttackType;
		}
	}
	
	public int UnitInstanceId
	{          
		get
		{
			return _unitInstanceId;
		}
		set
		{
			// Instance id is the sort key from GetCompareValue, so responders are sorted again
			// whenever it changes.
			_unitInstanceId = value;
			CogNotificationController.Instance.SortResponders();
		}
	}
	
	//Used When we need custom look for a unit deployed already logic going on 
	//Currently used just for Custom Reinforcements 
	public CogUnitData UnitData
	{
		// The override wins while set. The setter assigns only when no data is set yet.
		get { return _overridingUnitData != null ? _overridingUnitData : _unitData; }
		set
		{
			if (_unitData == null)
			{
				_unitData = value;
			}
		}
	}
	
	public CogUnitData OverridingUnitData { get { return _overridingUnitData; } set { _overridingUnitData = value; } }
	
	/// <summary>
	/// Built from the original data even while an override is active.
	/// </summary>
	public string IdKey { get { return "#" + _unitInstanceId + " (" + OriginalUnitData.id + "r" + OriginalUnitData.Revision + ")"; } }
	
	public CogUnitData OriginalUnitData {get {return _unitData;} }

	/// <summary>
	/// True only for the active player's unit during Assault with an attack left and attacking
	/// allowed.
	/// </summary>
	public bool Ready
	{
		get
		{
			if(ControllingPlayer != CogGamePhaseController.Instance.activePlayer)
			{
				return false;
			}
			if(CogGamePhaseController.Instance.currentPhase != CogGamePhaseController.Phase.Assault)
			{
				return false;
			}
			if(_attacksThisTurn > 0 && CanAttack)
			{
				return true;
			}
			return false;
		}
	}

	public List<GameObject> CurrentAbilities { get { return _currentAbilities; } }

	public List<CogUnitCondition> UnitConditions { get { return _unitConditions; } }

	public CogWalkBehavior MoveBehavior { get { return _moveBehavior; } }

	/// <summary>
	/// Height added by the flying offset, 0 for units not flying.
	/// </summary>
	public float FlyingYOffset
	{
		get
		{
			if(flyingOffset != null)
			{
				return flyingOffset.GetOffset().y;
			}
			return 0;
		}
	}

	/// <summary>
	/// Assigning goes through SetOfficialTile, so map node ownership moves with it.
	/// </summary>
	public Vector2 OfficialTile
	{
		get { return _officialTile; }
		set { SetOfficialTile(value); }
	}

	public Vector2 VisualTile { set { visualTile = value; } }

	private bool _canDropResource = true;
	public bool CanDropResource { get { return _canDropResource; } set { _canDropResource = value; } }

	/// <summary>
	/// Units sort by instance id.
	/// </summary>
	public override int GetCompareValue()
	{
		return _unitInstanceId;
	}
}
