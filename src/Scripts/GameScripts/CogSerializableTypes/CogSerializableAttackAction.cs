/*
 * Replays an attack between two units identified by instance IDs, along with the crit flag and the
 * damage seen when it was serialized. Play resolves both IDs back to live units and reruns the
 * attack through the combat controller with the recorded crit flag. It logs an error when the
 * replayed full damage differs from the stored value.
 */
using UnityEngine;

public class CogSerializableAttackAction : CogSerializableAction
{
	private int _unitInstanceID, _targetInstanceID;
	private bool _crit;
	private int _damage;
	
	public CogSerializableAttackAction()
		: base () 
	{
		ActionType = CogActionType.Attack.ToString();
	}
	
	public CogSerializableAttackAction(CogUnitController unit, CogUnitController target, bool crit, int damage)
		: this()
	{
		_unitInstanceID = unit.UnitInstanceId;
		_targetInstanceID = target.UnitInstanceId;
		_crit = crit;
		_damage = damage;
	}
	
	public int UnitInstanceID { get { return _unitInstanceID; } set { _unitInstanceID = value; } }
	public int TargetInstanceID { get { return _targetInstanceID; } set { _targetInstanceID = value; } }
	public bool Crit { get { return _crit; } set { _crit = value; } }
	public int Damage { get { return _damage; } set { _damage = value; } }
	
	public override bool IsPlayerInitiatedAction() {
		return true;
	}

	/// <summary>
	/// The playback length is 1.5 seconds, compared with 0.15 to 0.35 seconds for the mine,
	/// hero-collect and deal actions.
	/// </summary>
	public override float ActionLength {
		get {
			return 1.5f;
		}
	}

	public override void Play ()
	{
		base.Play ();
		CogUnitController attacker = CogCombatUtil.GetUnitByUnitInstanceID(_unitInstanceID),
			defender = CogCombatUtil.GetUnitByUnitInstanceID(_targetInstanceID);
		
		// If either unit can't be found, the attack is skipped and combat state stays unchanged.
		if (attacker != null && defender != null)
		{
			CogAttackInfo info = CogCombatController.Instance.Attack(attacker, defender, Crit, false, false);
			if(info.GetFullDamage() != _damage) {
				Debug.LogError ("[MG] Playback of Attack had different damage. Playback showed: " + info.Damage + " while we serialized: " + this + " unit has "+ defender.GetCurrentHitPoints() + " hp but should have " + (defender.GetCurrentHitPoints() - (_damage - info.Damage)));
			}
		}
	}
	
	public override string ToString ()
	{
		return base.ToString () + " AttackerID: " + _unitInstanceID + " DefenderID: " + _targetInstanceID + " Damage: " + _damage + " Crit: " + Crit;
	}
}
