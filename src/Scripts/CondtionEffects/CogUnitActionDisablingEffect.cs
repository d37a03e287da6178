/*
 * Blocks one kind of unit action, movement, attack or ability, while the condition is in play.
 * Entry calls the unit's matching Add method and exit calls the matching Remove method.
 */
using UnityEngine;

public class CogUnitActionDisablingEffect: CogUnitConditionEffect
{
	/// <summary>
	/// Exit undoes whichever action this names at that time, so it must not change while the effect
	/// is in play.
	/// </summary>
	public UnitAction actionToDisable;


	#region implemented abstract members of CogUnitConditionEffect

	public override void Setup ()
	{

	}

	public override void OnEffectComesIntoPlay (ICogUnitConditionAffectable unit)
	{
		if (unit as CogUnitController) {
			CogUnitController unitController = (CogUnitController)unit;
			switch (actionToDisable) {
			case UnitAction.Movement:
				unitController.AddDisableMove ();
				break;
			case UnitAction.Attack:
				unitController.AddDisableAttack ();
				break;
			case UnitAction.Ability:
				unitController.AddDisableAbility ();
				break;
			// Any other value disables nothing.
			default:
				break;
			}
		}
	}

	public override void DoEffect ()
	{

	}

	public override void OnEffectLeavesPlay (ICogUnitConditionAffectable unit)
	{
		if (unit as CogUnitController) {
			CogUnitController unitController = (CogUnitController)unit;
			switch (actionToDisable) {
			case UnitAction.Movement:
				unitController.RemoveDisableMove ();
				break;
			case UnitAction.Attack:
				unitController.RemoveDisableAttack ();
				break;
			case UnitAction.Ability:
				unitController.RemoveDisableAbility ();
				break;
			default:
				break;
			}
		}
	}

	public override CogConstants.ConditionEffectType GetConditionEffectType ()
	{
		return CogConstants.ConditionEffectType.UnitActionDisablingEffect;
	}
	public override long GetIntData ()
	{
		return 0;
	}

	public override void SetIntData (long intData)
	{
		
	}
	#endregion

	/// <summary>
	/// Values for actionToDisable; each maps to one Add/Remove pair above.
	/// </summary>
	public enum UnitAction{Movement, Attack, Ability};

}
