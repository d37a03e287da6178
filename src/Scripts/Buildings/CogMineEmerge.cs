/*
 * Animates a mine model rising out of the ground through three stages. Setting Stage shows the
 * renderer, swaps the material and mesh, records the start time and flags Update. For
 * buildDuration seconds Update jitters the position, wobbles the yaw and interpolates the height
 * from the previous stage toward the new one; it then snaps to the final height and hides the
 * renderer for Empty. Heights are offsets below rest: 0 at Complete, down to minus the full height
 * at Empty. The material depends on resource type, the controlling player's alternate-visuals
 * setting and completeness; the mesh depends on Upgraded and completeness.
 */
using System;
using UnityEngine;

public class CogMineEmerge : CogMonoBehaviour
{
	private bool _upgraded;

	private CogConstants.ResourceType _resourceType;

	/// <summary>
	/// Writing this public field directly skips SetStage, so no animation, renderer change or mesh
	/// swap follows.
	/// </summary>
	public CogMineEmerge.EMineStage _stage;

	private float rockHeight;

	/// <summary>
	/// Starting at Complete means the first animation interpolates from rest height, offset 0.
	/// </summary>
	private CogMineEmerge.EMineStage _prev = CogMineEmerge.EMineStage.Complete;

	public UnityEngine.Vector3 rumble = new UnityEngine.Vector3(0.02f, 0.02f, 0.02f);

	public float buildDuration = 1f;

	private bool bNeedsUpdate;

	private float buildStart;

	private UnityEngine.BoxCollider box;

	public UnityEngine.Material Gold;

	public UnityEngine.Material GoldAlt;

	public UnityEngine.Material Emerald;

	public UnityEngine.Material EmeraldAlt;

	public UnityEngine.Material Amethyst;

	public UnityEngine.Material AmethystAlt;

	public UnityEngine.Material GoldUpgrade;

	public UnityEngine.Material GoldUpgradeAlt;

	public UnityEngine.Material EmeraldUpgrade;

	public UnityEngine.Material EmeraldUpgradeAlt;

	public UnityEngine.Material AmethystUpgrade;

	public UnityEngine.Material AmethystUpgradeAlt;

	public UnityEngine.Mesh smallMine;

	public UnityEngine.Mesh smallMineComplete;

	public UnityEngine.Mesh largeMine;

	public UnityEngine.Mesh largeMineComplete;

	public CogMineController MineController;

	private readonly float SMALL_HEIGHT = 0.328463f;

	private readonly float LARGE_HEIGHT = 0.547417f;

	public bool Upgraded
	{
		get
		{
			return this._upgraded;
		}
		set
		{
			if (this._upgraded != value)
			{
				this.SetUpgraded(value);
			}
		}
	}

	public CogConstants.ResourceType ResourceType
	{
		get
		{
			return this._resourceType;
		}
		set
		{
			if (this._resourceType != value)
			{
				this.SetResourceType(value);
			}
		}
	}

	public CogMineEmerge.EMineStage Stage
	{
		get
		{
			return this._stage;
		}
		set
		{
			if (this._stage != value)
			{
				this.SetStage(value);
			}
		}
	}

	protected override void Start()
	{
		base.Start();
		// buildStart is still 0 here, so this first pass snaps to the current stage's height once
		// Time.fixedTime exceeds buildDuration, or animates until then.
		this.bNeedsUpdate = true;
		base.renderer.enabled = false;
	}

	protected override void Update()
	{
		if (!this.bNeedsUpdate)
		{
			return;
		}
		// Time.fixedTime is used both here and in SetStage, so elapsed time is measured on one
		// clock.
		float elapsed = Time.fixedTime - this.buildStart;
		float progress = elapsed / this.buildDuration;
		UnityEngine.Vector3 localPosition = base.transform.localPosition;
		// A progress of exactly 1 still takes the animated branch; the snap happens on the first
		// frame past it.
		if (progress > 1f)
		{
			// Starting from a zero vector discards the jitter, leaving x and z at 0 and y at the
			// target height.
			localPosition = new UnityEngine.Vector3();
			this._prev = this._stage;
			this.bNeedsUpdate = false;
			localPosition.y += this.GetTargetHeight(this._stage);
			if (this._stage == CogMineEmerge.EMineStage.Empty)
			{
				base.renderer.enabled = false;
			}
		}
		else
		{
			// Jitter is scaled by the local scale so the shake stays proportional to the model's
			// size.
			localPosition.x = UnityEngine.Random.Range(-this.rumble.x, this.rumble.x) * base.transform.localScale.x;
			localPosition.y = UnityEngine.Random.Range(-this.rumble.y, this.rumble.y) * base.transform.localScale.y;
			localPosition.z = UnityEngine.Random.Range(-this.rumble.z, this.rumble.z) * base.transform.localScale.z;
			float previousStageHeight = this.GetTargetHeight(this._prev);
			float stageHeight = this.GetTargetHeight(this._stage);
			// Example: an unupgraded mine with y scale 1 going from Empty to Building1 moves from
			// -0.328463 to -0.1313852; at progress 0.5 it sits at -0.2299241 before jitter.
			localPosition.y += previousStageHeight + (stageHeight - previousStageHeight) * progress;
			UnityEngine.Vector3 localEulerAngles = base.transform.localEulerAngles;
			// Each frame adds up to 3 degrees to the current yaw, following two full sine cycles
			// over the build.
			localEulerAngles.y += 3f * UnityEngine.Mathf.Sin(progress * UnityEngine.Mathf.PI * 4f);
			base.transform.localEulerAngles = localEulerAngles;
		}
		base.transform.localPosition = localPosition;
	}

	private float GetTargetHeight(CogMineEmerge.EMineStage cur)
	{
		// An upgraded mine uses LARGE_HEIGHT without scaling, while a small mine's height is
		// multiplied by localScale.y.
		float fullHeight = (!this._upgraded) ? (this.SMALL_HEIGHT * base.transform.localScale.y) : this.LARGE_HEIGHT;
		float heightFraction = 0f;
		if (cur == CogMineEmerge.EMineStage.Building1)
		{
			heightFraction = 0.6f;
		}
		else if (cur == CogMineEmerge.EMineStage.Complete)
		{
			heightFraction = 1f;
		}
		// Empty keeps fraction 0, giving minus the full height; Building1 gives -0.4 times the
		// full height; Complete gives 0.
		return heightFraction * fullHeight - fullHeight;
	}

	private void SetStage(CogMineEmerge.EMineStage next)
	{
		// The renderer is shown even for Empty so the sinking animation is visible; Update hides
		// it again once the animation finishes.
		base.renderer.enabled = true;
		this._stage = next;
		this.bNeedsUpdate = true;
		this.UpdateRenderer();
		// _prev changes only when an animation finishes, so a stage change made mid-animation
		// interpolates from the last finished stage, not from the current position.
		this.buildStart = Time.fixedTime;
	}

	private void UpdateRenderer()
	{
		base.renderer.material = this.GetMaterial();
		// Reading renderer.material gives this renderer its own material instance, so the shader
		// swap affects only this mine.
		if (base.renderer.material.shader.name != "Unlit/Texture")
		{
			base.renderer.material.shader = UnityEngine.Shader.Find("Unlit/Texture");
		}
		UnityEngine.Mesh mesh;
		if (this._stage == CogMineEmerge.EMineStage.Complete)
		{
			mesh = ((!this.Upgraded) ? this.smallMineComplete : this.largeMineComplete);
		}
		else
		{
			mesh = ((!this.Upgraded) ? this.smallMine : this.largeMine);
		}
		base.GetComponent<UnityEngine.MeshFilter>().mesh = mesh;
	}

	/// <summary>
	/// Only the stored type changes; the material is picked again at the next Stage or Upgraded
	/// change.
	/// </summary>
	private void SetResourceType(CogConstants.ResourceType type)
	{
		this._resourceType = type;
	}

	private UnityEngine.Material GetMaterial()
	{
		// The "Upgrade" materials are chosen by IsComplete, not by Upgraded. Any resource type
		// other than Gold or Emerald uses the Amethyst materials.
		switch (this._resourceType)
		{
		case CogConstants.ResourceType.Gold:
			// Alternate visuals are considered only when a MineController is assigned.
			if (this.MineController != null && CogCombatController.Instance.ShouldPlayerUseAltVisuals(this.MineController.ControllingPlayer))
			{
				return (!this.IsComplete()) ? this.GoldAlt : this.GoldUpgradeAlt;
			}
			return (!this.IsComplete()) ? this.Gold : this.GoldUpgrade;
		case CogConstants.ResourceType.Emerald:
			if (this.MineController != null && CogCombatController.Instance.ShouldPlayerUseAltVisuals(this.MineController.ControllingPlayer))
			{
				return (!this.IsComplete()) ? this.EmeraldAlt : this.EmeraldUpgradeAlt;
			}
			return (!this.IsComplete()) ? this.Emerald : this.EmeraldUpgrade;
		default:
			if (this.MineController != null && CogCombatController.Instance.ShouldPlayerUseAltVisuals(this.MineController.ControllingPlayer))
			{
				return (!this.IsComplete()) ? this.AmethystAlt : this.AmethystUpgradeAlt;
			}
			return (!this.IsComplete()) ? this.Amethyst : this.AmethystUpgrade;
		}
	}

	private bool IsComplete()
	{
		return this._stage == CogMineEmerge.EMineStage.Complete;
	}

	private void SetUpgraded(bool val)
	{
		this._upgraded = val;
		this.UpdateRenderer();
	}

	public enum EMineStage
	{
		Empty,
		Building1,
		Complete
	}
}
