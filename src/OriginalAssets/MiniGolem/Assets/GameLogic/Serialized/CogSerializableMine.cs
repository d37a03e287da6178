/*
 * Extends the unit snapshot with a mine's progress, upgraded flag and resource type. The mine
 * constructor first runs the unit constructor, which fills every unit field, and then copies these
 * three values; the parameterless constructor leaves them at their defaults.
 */
using System;
using UnityEngine;

/**
 * Mine (Resource Node) Class
 * 
 * Serializable version of a mine
 */
public class CogSerializableMine : CogSerializableUnit
{
	#region Variables
	protected int _progress;
	protected bool _upgraded;
	protected CogConstants.ResourceType _resourceType;
	#endregion
	
	#region Getter / Setter
	public int Progress {
		get { return _progress; }
		set { _progress = value; }
	}
	
	public bool Upgraded {
		get { return _upgraded; }
		set { _upgraded = value; }
	}
	
	public CogConstants.ResourceType ResourceType {
		get { return _resourceType; }
		set { _resourceType = value; }
	}
	#endregion
	
	#region Constructor
	
	/** Constructors */
	public CogSerializableMine() : base()
	{
	}
	
	public CogSerializableMine(CogMineController mine) : base(mine)
	{
		_progress = mine.Progress;
		_upgraded = mine.Upgraded;
		_resourceType = mine.ResourceType;
	}
	#endregion
}
