using System.Collections.Generic;
using UnityEngine;

using MireNo;

public class CogShrineController : CogTotemController
{

	/// <summary>
	/// Indicates which player is responsible for keeping this shrine alive.
	/// </summary>
	public override CogCombatPlayerController OwningPlayer {
		get { return this._owningPlayer; }
		set { 
			this._owningPlayer = value;
			if(!this._owningPlayer.shrines.Contains(this)) {
				this._owningPlayer.shrines.Add(this);
			}
			if(ControllingPlayer == null) {
				ControllingPlayer = value;
			}
			RefreshFacingDirection();
			CogCombatController.Instance.EssentialUnitAdded(this);
		}
	}

	public override bool IsEssential()
	{
		return true;
	}

	/// <summary>
	/// Destroy the unit. Remove it from the board. Play a death animation.
	/// </summary>
	public override void Die(bool playAnimation = true, bool unitKilled = true, bool playDefendSound = true, bool addToGraveYard = true) {
		if(IsDead()) {
			return;
		}
		base.Die(playAnimation, unitKilled, playDefendSound, addToGraveYard);
		if(this._owningPlayer.shrines.Contains(this)) {
			this._owningPlayer.shrines.Remove(this);
		}
		CogCombatController.Instance.EssentialUnitRemoved(this);
	}

	/// <summary>
	/// Updates a unit scale. Use this function to set its scale intead of directly modifying the scale.
	/// </summary>
	public override Vector3 UpdateScale()
	{
		var baseScale = CogMapController.Instance.GetScaleForLayer(this.gameObject.layer, this.BaseScale);
		Vector3 responseVector = new Vector3(baseScale.x, baseScale.x, baseScale.x);
		CogTransform.localScale = responseVector;
		return responseVector;
	}

}
