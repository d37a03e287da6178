/*
 * Spawns a visual effect object on a tile, described by a '|'-separated string. The first element
 * is the resource path. Four more optional elements give the inclusive-or-exclusive bounds that
 * RandomRange uses for a random x and y tile. Without them, the effect goes one tile below the
 * target in y.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogTileEffectAbilityFunction : CogAbilityFunction
{
	/// <summary>
	/// Format is path, or path|minX|maxX|minY|maxY. The four bounds must parse as integers, or
	/// Convert.ToInt32 throws.
	/// </summary>
	public string TileEffectStringPath;
	
	public override bool DoEffect (ICogTargetable target, Dictionary<string, object> notificationData)
	{
		
		char c = '|';
		string[] EffectDataArray = TileEffectStringPath.Split(c);
		
		if(EffectDataArray.Length < 1)
			return false;
		
		Object resource = CogAssetController.LoadResource(EffectDataArray[0], string.Empty, true);
		// The loaded resource is instantiated here. The name prefab therefore holds the live
		// instance, and a failed load leaves it null.
		GameObject prefab = resource != null ? (GameObject)GameObject.Instantiate(resource) : null;
		if(prefab == null)
		{
			Debug.LogError("[MG] Could not load: " + EffectDataArray[0] + " from " + this);
			return false;
		}
		
		
		Vector2 TileTarget;
		float x = 0f;
		float y = 0f;
		if(EffectDataArray.Length < 5)
		{
			// Subtracts one from y. For example, a target on tile (4, 6) places the effect at (4,
			// 5).
			TileTarget = target.GetTile()- new Vector2(0,1);
		}else{
			// When the bounds are present, the target tile is ignored completely.
			int r_x = CogCombatController.Instance.RandomRange(System.Convert.ToInt32(EffectDataArray[1]), System.Convert.ToInt32(EffectDataArray[2]));
			int r_y = CogCombatController.Instance.RandomRange(System.Convert.ToInt32(EffectDataArray[3]), System.Convert.ToInt32(EffectDataArray[4]));
			TileTarget = new Vector2(r_x, r_y);
		}
		
		Vector3 pos = CogMapController.Instance.GetPositionForEntry(TileTarget,2);
		
		pos = new Vector3(pos.x + x, pos.y+y, pos.z);
		
		// Objects with a scale-transform component are positioned through it. Others get their
		// local position set directly.
		CogScaleTransformBehavior sTransform = prefab.GetComponent<CogScaleTransformBehavior>();
		if(sTransform != null)
		{
			sTransform.SetLocalPosition(pos);
		}else{
			prefab.transform.localPosition = pos;
		}
		
		return true;
	}
	
	public override string[] GetTextureAtlasPaths()
	{
		return null;
	}
	
	protected override bool WillRunOnTarget (ICogTargetable target, Dictionary<string, object> notificationData)
	{
		char c = '|';
		string[] EffectDataArray = TileEffectStringPath.Split(c);
		
		if(EffectDataArray.Length < 1)
			return false;
		
		
		return true;
	}
}
