/*
 * Replays collecting from a mine. Play finds the mine by its instance ID, adds the recorded amount
 * to it and then calls CollectMine, and it does nothing if the mine is missing.
 * IgnoreStandardDelay returns true.
 */
using UnityEngine;

public class CogSerializableMineCollectAction : CogSerializableAction
{
	private int _mineInstanceID;
	private int _amount;
	
	public CogSerializableMineCollectAction()
		: base () 
	{
		ActionType = CogActionType.MineCollect.ToString();
	}
	
	public CogSerializableMineCollectAction(CogMineController mine, int amount)
		: this()
	{
		_mineInstanceID = mine.UnitInstanceId;
		_amount = amount;
	}
	
	public int MineInstanceId { get { return _mineInstanceID; } set { _mineInstanceID = value; } }
	public int Amount { get { return _amount; } set { _amount = value; } }
	
	public override float ActionLength {
		get {
			return 0.15f;
		}
	}
	
	public override void Play ()
	{
		base.Play ();
		CogMineController mine = CogCombatUtil.GetMineByInstanceID(_mineInstanceID);
		if(mine != null) {
			// The recorded amount goes into the mine before CollectMine runs on it.
			mine.AddResources(_amount);
			mine.CollectMine();
		}
	}

	public override bool IgnoreStandardDelay ()
	{
		return true;
	}
	
	public override string ToString ()
	{
		return base.ToString () + " MineID: " + _mineInstanceID + " Amount: " + _amount;
	}
}
