using UnityEngine;

public abstract class CogConditionEffect : CogMonoBehaviour
{
	// Status Effects
	public abstract CogConstants.ConditionEffectType GetConditionEffectType();

	//The function that sets up the condition before it comes into play (after ConditionEffects are added)
	public abstract void Setup();
}
