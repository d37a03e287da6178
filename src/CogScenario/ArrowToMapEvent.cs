/*
 * An arrow event aimed at a map grid cell. Target is resolved on every read: the unit on the cell,
 * else the mine on it, else null. ShowArrow parents the arrow to that target at offset. If the
 * cell is empty, it places a free arrow at the cell's map-space position plus offset instead.
 * Either way the arrow ends up on layer 0.
 */
using System;
using UnityEngine;

namespace CogScenario
{
	[Serializable]
	public class ArrowToMapEvent : CogScenario.ArrowEvent
	{
		public Vector2 location;

		public Vector2 Location
		{
			get
			{
				return this.location;
			}
			set
			{
				this.location = value;
			}
		}

		/// <summary>
		/// Only the getter is overridden: setting Target writes the base field, which this getter
		/// never reads.
		/// </summary>
		public override UnityEngine.GameObject Target
		{
			get
			{
				CogUnitController cogUnitController = CogCombatUtil.GetUnitOccupyingSpace(this.location, null);
				if (cogUnitController == null)
				{
					cogUnitController = CogCombatUtil.GetMineOccupyingSpace(this.location);
				}
				if (cogUnitController == null)
				{
					return null;
				}
				return cogUnitController.gameObject;
			}
		}

		protected override void ShowArrow()
		{
			if (this.Target != null)
			{
				base.ShowArrow();
				CogScaleTransformBehavior arrowScale = this.instance.GetComponent<CogScaleTransformBehavior>();
				arrowScale.SetLocalPositionX(this.offset.x);
				arrowScale.SetLocalPositionY(this.offset.y);
			}
			else
			{
				// This branch skips base.ShowArrow, so no fade-in, parenting or bounce is started
				// for a free arrow.
				UnityEngine.GameObject arrow = this.GetArrow();
				this.instance = (UnityEngine.Object.Instantiate(arrow) as UnityEngine.GameObject);
				CogScaleTransformBehavior arrowScale = this.instance.GetComponent<CogScaleTransformBehavior>();
				arrowScale.SetPosition(CogMapController.Instance.GridspaceToMapspace(this.location) + new Vector3(this.offset.x, this.offset.y, 0f));
				arrowScale.Refresh();
			}
			// Layer 0 replaces whatever layer the prefab carried, so Standing.GetRotation does not
			// skip the arrow on account of layer 9.
			this.instance.layer = 0;
		}
	}
}
