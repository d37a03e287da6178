/*
 * Snapshot of a unit. It holds identity (instance ID, unit data ID and revision, card level and
 * card instance IDs), owner and controller as player numbers, health, a single map location, and
 * arrays of ability and condition snapshots. The unit constructor delegates to the virtual
 * PopulateUnit, which reads everything from the live controller. The hero and mine snapshots build
 * on this through the same constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class CogSerializableUnit : CogSerializableObject
{
	//
	// Setup
	//
	protected int _unitInstanceID;
	public int UnitInstanceID {
		get { return _unitInstanceID; }
		set { _unitInstanceID = value; }
	}
	protected long _unitID;
	public long UnitID {
		get { return _unitID; }
		set { _unitID = value; }
	}
	protected int _revision;
	public int Revision {
		get { return _revision; }
		set { _revision = value; }
	}
	protected int _cardLevel;
	public int CardLevel {
		get { return _cardLevel; }
		set { _cardLevel = value; }
	}
	protected long _cardInstanceID;
	public long CardInstanceID {
		get { return _cardInstanceID; }
		set { _cardInstanceID = value; }
	}
	/// <summary>
	/// Keeps -1 when the snapshot comes from the parameterless constructor; PopulateUnit overwrites
	/// it.
	/// </summary>
	protected long _transferredCardInstanceId = -1;
	public long TransferredCardInstanceId {
		get { return _transferredCardInstanceId; }
		set { _transferredCardInstanceId = value; }
	}
	
	//
	// Additional Data
	//
	protected int _owningPlayerID;
	public int OwningPlayerID {
		get { return _owningPlayerID; }
		set { _owningPlayerID = value; }
	}
	protected int _controllingPlayerID;
	public int ControllingPlayerID {
		get { return _controllingPlayerID; }
		set { _controllingPlayerID = value; }
	}
	protected int _health;
	public int Health {
		get { return _health; }
		set { _health = value; }
	}
	protected Vector2 _location;
	public Vector2 Location {
		get { return _location; }
		set { _location = value; }
	}
	protected CogSerializableAbility[] _abilities;
	public CogSerializableAbility[] Abilities {
		get { return _abilities; }
		set { _abilities = value; }
	}
	protected CogSerializableCondition[] _conditions;
	public CogSerializableCondition[] Conditions {
		get { return _conditions; }
		set { _conditions = value; }
	}
	
	/// <summary>
	/// Readable label; e.g. instance 7 with unit ID 1001 and revision 3 gives #7 (1001r3).
	/// </summary>
	public string IdKey {
		get {
			return "#" + _unitInstanceID + " (" + UnitID + "r" + Revision + ")";
		}
	}
	
	public CogSerializableUnit() : base()
	{
	}
	
	public CogSerializableUnit(CogUnitController unit) : base()
	{
		// Called from the base constructor, so an override in a subclass runs before that
		// subclass's constructor body.
		PopulateUnit(unit);
	}
	
	protected virtual void PopulateUnit(CogUnitController unit)
	{
		_unitInstanceID = unit.UnitInstanceId;
		_unitID = unit.OriginalUnitData.id;
		_revision = unit.OriginalUnitData.Revision;
		_cardLevel = unit.CardLevel;
		_cardInstanceID = unit.CardInstanceId;
		_transferredCardInstanceId = unit.TransferredCardInstanceId;
		
		// Player IDs use -1 for none, 1 for playerOne and 2 for any other player, matching the
		// spawn point snapshot.
		_owningPlayerID = -1;
		if(unit.OwningPlayer!= null) {
			_owningPlayerID = unit.OwningPlayer == CogCombatController.Instance.playerOne ? 1 : 2;
		}
		_controllingPlayerID = -1;
		if(unit.ControllingPlayer!= null) {
			_controllingPlayerID = unit.ControllingPlayer == CogCombatController.Instance.playerOne ? 1 : 2;
		}
		_health = unit.GetCurrentHitPoints();
		// Only the first occupied tile is kept; a unit occupying no tiles is stored at (0, 0), the
		// same as one standing there.
		_location = Vector2.zero;
		List<Vector2> occupiedTiles = unit.GetOccupiedTiles();
		if(occupiedTiles.Count > 0) {
			_location = occupiedTiles[0];
		}
		
		List<CogSerializableAbility> cogAbilityList = new List<CogSerializableAbility>();
		// Ability objects without a CogAbility component are skipped, so Abilities can be shorter
		// than CurrentAbilities.
		foreach(GameObject ability in unit.CurrentAbilities) {
			CogAbility cogAbility = ability.GetComponent<CogAbility>();
			if(cogAbility != null) {
				cogAbilityList.Add(new CogSerializableAbility(cogAbility));
			}
		}
		_abilities = cogAbilityList.ToArray();
		
		List<CogSerializableCondition> cogConditionList = new List<CogSerializableCondition>();
		// Every unit condition is converted, with no filtering.
		foreach(CogCondition condition in unit.UnitConditions) {
			CogSerializableCondition serializedCondition = new CogSerializableCondition(condition);
			cogConditionList.Add(serializedCondition);
		}
		_conditions = cogConditionList.ToArray();

	}
}
