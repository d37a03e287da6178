/*
 * An arrow event aimed at a GUI object identified by name. Reading Target looks the object up once
 * with GameObject.Find and caches it. Setting Target records the object's name so it can be found
 * again. ShowArrow puts the arrow on layer 9, which Standing.GetRotation leaves untilted, and
 * places it at offset in local coordinates.
 */
using System;

namespace CogScenario
{
	[Serializable]
	public class ArrowToGuiEvent : CogScenario.ArrowEvent
	{
		public string targetName;

		public override UnityEngine.GameObject Target
		{
			get
			{
				if (this.target != null)
				{
					return this.target;
				}
				// Without a cached object or a name there is nothing to look up. If Find returns
				// null, the next read searches again.
				if (this.targetName == null)
				{
					return null;
				}
				this.target = UnityEngine.GameObject.Find(this.targetName);
				return this.target;
			}
			set
			{
				this.target = value;
				if (value == null)
				{
					this.targetName = null;
				}
				else
				{
					this.targetName = this.target.name;
				}
			}
		}

		protected override void ShowArrow()
		{
			base.ShowArrow();
			this.instance.layer = 9;
			CogScaleTransformBehavior component = this.instance.GetComponent<CogScaleTransformBehavior>();
			component.SetLocalPositionX(this.offset.x);
			component.SetLocalPositionY(this.offset.y);
		}
	}
}
