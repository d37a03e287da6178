using UnityEngine;

public abstract class CogCardConditionEffect : CogConditionEffect
{
	public abstract void OnEffectComesIntoPlay(CogCombatCardBehavior card);            //Called just after condition is attached to card (AFTER WE INITIALIZE)
	public abstract void DoEffect();                                                   //Called just before conditions age's
	public abstract void OnEffectLeavesPlay(CogCombatCardBehavior card);               //Called just before condition is removed from card
}
