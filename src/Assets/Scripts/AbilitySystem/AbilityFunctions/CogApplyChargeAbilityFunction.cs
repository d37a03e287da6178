/*
 * Charges the ability's unit in a straight line toward a unit target, then deals physical damage
 * once the charge ends. DoEffect picks the stopping tile, builds the attack into _attackInfo and
 * subscribes to "cogUnitStoppedCharging". The handler then applies the attack, sends
 * "cogAfterUnitReceiveDamage" and unsubscribes.
 */
using UnityEngine;

using System.Collections.Generic;

public class CogApplyChargeAbilityFunction : CogAbilityFunction {
	/// <summary>
	/// Set by DoEffect and read by OnUnitStoppedCharging; a later DoEffect replaces it.
	/// </summary>
	CogAttackInfo _attackInfo = null;


	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogUnitController))
			return false;

		CogAttackInfo attackInfo = new CogAttackInfo();
		Vector2 closestTile = unit.GetTile();
		int closestDiff = int.MaxValue;
		
		// Only tiles sharing the unit's column or row count; if none do, closestTile stays the
		// unit's own tile. Example: unit at (2,5), target tile (2,1) gives diff 4, trimmed to 3,
		// so closestTile is (2,2), next to the target.
		foreach(Vector2 tile in target.GetOccupiedTiles()) {
			int diff = 0;
			if( tile.x == unit.GetTile().x) {
				diff = (int)unit.GetTile().y - (int)tile.y;
				// Negative diffs need there to be one added, otherwise stop the charge before the unit
				diff = diff < 0 ? diff + 1 : diff - 1;
				if(Mathf.Abs(closestDiff) > Mathf.Abs(diff)) {
					closestTile = unit.GetTile() + new Vector2(0, diff / -1);
					closestDiff = diff;
				}
			} else if(tile.y == unit.GetTile().y) {
				diff = (int)unit.GetTile().x - (int)tile.x;
				// Negative diffs need there to be one added, otherwise stop the charge before the unit
				diff = diff < 0 ? diff + 1 : diff - 1;
				if(Mathf.Abs(closestDiff) > Mathf.Abs(diff)) {
					closestTile = unit.GetTile() + new Vector2(diff / -1, 0);
					closestDiff = diff;
				}
			}
		}

		attackInfo.Attacker = unit;
		attackInfo.Defender = (CogUnitController)target;
		// The value ChargeToTile returns is scaled by 1.5 and truncated, so 5 gives 7.
		attackInfo.Damage = (int)(1.5 * unit.ChargeToTile(closestTile, (CogUnitController)target));
		attackInfo.DamageType = CogConstants.DamageType.Physical;
		_attackInfo = attackInfo;

		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUnitStoppedCharging", OnUnitStoppedCharging);

		return true;
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogUnitController;
	}

	void OnUnitStoppedCharging(Dictionary<string, object> notificationData) {
		if(notificationData.ContainsKey("unit") && notificationData["unit"].Equals(unit)) {
			_attackInfo.Defender.Defend(_attackInfo);
			Dictionary<string, object> receiveDamageInfo = new Dictionary<string, object>();
			receiveDamageInfo.Add("attacker", unit);
			receiveDamageInfo.Add("target", _attackInfo.Defender);
			receiveDamageInfo.Add("attackInfo", _attackInfo);
			CogNotificationController.Instance.SendNotification("cogAfterUnitReceiveDamage", receiveDamageInfo);
		}

		// Runs on each received notification, whether or not it named this unit.
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUnitStoppedCharging", OnUnitStoppedCharging);
	}
}
