/*
 * Creates a trap on an empty tile by instantiating the resource at trapPath and setting it up with
 * the tile and ability source. The duration can be overridden, and the trap is then added to the
 * map controller's trap list.
 */
using UnityEngine;

using CogNetwork;

using System.Collections.Generic;

public class CogApplyTrapAbilityFunction : CogAbilityFunction {
	public bool overrideTrapDuration = true;
	public int trapDuration = -1;

	public string trapPath = "GameLogic/Traps/ChasmTile";

	public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData) {
		if(!(target is CogEmptySpaceTargetable))
			return false;

		CogEmptySpaceTargetable spaceTarget = (CogEmptySpaceTargetable)target;
		GameObject trapGo = (GameObject)Object.Instantiate(CogAssetController.LoadResource(trapPath));
		// The loaded prefab must carry a CogTrapTile component.
		CogTrapTile trap = trapGo.GetComponent<CogTrapTile>();

		trap.SetupTrap(spaceTarget.GetTile(), AbilitySource, trapPath);

		if(overrideTrapDuration) {
			// With the override on, the default trapDuration of -1 is written as is.
			trap.duration = trapDuration;
		}

		CogMapController.Instance.traps.Add(trap);

		return true;
	}

	public override string[] GetTextureAtlasPaths() {
		return null;
	}

	protected override bool WillRunOnTarget(ICogTargetable target, Dictionary<string, object> notificationData) {
		return target is CogEmptySpaceTargetable;
	}
}
