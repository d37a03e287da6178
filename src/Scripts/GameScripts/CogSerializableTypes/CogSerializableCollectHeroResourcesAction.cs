/*
 * Replays a hero collecting leftover amethyst, emerald and gold. Play looks up the hero by its
 * unit instance ID, starts the leftover-resource animation, and adds each resource whose stored
 * amount is positive. IgnoreStandardDelay returns true, and the playback length is a quarter
 * second.
 */
using UnityEngine;

public class CogSerializableCollectHeroResourcesAction : CogSerializableAction
{
	private int _heroInstanceId;
	private int _amethystAmount;
	private int _emeraldAmount;
	private int _goldAmount;
	
	public CogSerializableCollectHeroResourcesAction()
		: base () 
	{
		ActionType = CogActionType.CollectHeroResources.ToString();
	}
	
	public CogSerializableCollectHeroResourcesAction(CogHeroController hero, int amethystAmount, int emeraldAmount, int goldAmount) 
		: this()
	{
		_heroInstanceId = hero.UnitInstanceId;
		_amethystAmount = amethystAmount;
		_emeraldAmount = emeraldAmount;
		_goldAmount = goldAmount;
	}
	
	public int HeroInstanceId { get { return _heroInstanceId; } set { _heroInstanceId = value; } }
	public int AmethystAmount { get { return _amethystAmount; } set { _amethystAmount = value; } }
	public int EmeraldAmount { get { return _emeraldAmount; } set { _emeraldAmount = value; } }
	public int GoldAmount { get { return _goldAmount; } set { _goldAmount = value; } }
	
	public override float ActionLength {
		get {
			return 0.25f;
		}
	}
	
	public override void Play ()
	{
		base.Play ();
		// The 'as' cast yields null when the ID belongs to a unit that is not a hero, as well as
		// when nothing is found. In either case Play does nothing.
		CogHeroController hero = CogCombatUtil.GetUnitByUnitInstanceID(_heroInstanceId) as CogHeroController;
		if(hero != null) {
			CogGamePhaseController.Instance.AnimateHeroForLeftOverResources(hero);
			
			// Zero or negative amounts are skipped, so a record of 0,3,0 adds only 3 emerald and
			// makes a single AddResources call.
			if(_amethystAmount > 0) {
				hero.AddResources(CogConstants.ResourceType.Amethyst, _amethystAmount);
			}
			if(_emeraldAmount > 0) {
				hero.AddResources(CogConstants.ResourceType.Emerald, _emeraldAmount);
			}
			if(_goldAmount > 0) {
				hero.AddResources(CogConstants.ResourceType.Gold, _goldAmount);
			}
		}
	}

	public override bool IgnoreStandardDelay ()
	{
		return true;
	}
	
	public override string ToString ()
	{
		// The amounts print comma-separated in amethyst, emerald, gold order.
		return base.ToString () + " HeroInstanceID: " + _heroInstanceId + " Amount: " + _amethystAmount + "," + _emeraldAmount + "," + _goldAmount;
	}
}
