/*
 * Base for per-unit interaction behaviors. It caches the unit component from the same GameObject
 * in Awake and holds the tile and target lists that subclasses fill in SetupTargets and clear in
 * RemoveTiles.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogInteractBehavior : CogMonoBehaviour
{
	protected CogUnitController unit;
	protected List<CogInteractionTile> tiles = new List<CogInteractionTile>();
	protected List<ICogTargetable> targets = new List<ICogTargetable>();

	/*
	 * Methods
	 */
    protected override void Awake()
	{
		base.Awake();
		unit = GetComponent<CogUnitController>();
	}

	/// <summary>
	/// Does nothing by default. Subclasses such as the attack behavior build their targets and
	/// tiles here.
	/// </summary>
	public virtual void SetupTargets()
	{
		
	}
	
	public virtual void RemoveTiles()
	{
		
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
