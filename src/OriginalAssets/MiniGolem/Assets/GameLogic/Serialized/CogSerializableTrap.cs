/*
 * Snapshot of a trap tile. The trap path, duration, age and tile coordinates are copied one to one
 * from the CogTrapTile, with the duration read from its lowercase field.
 */
using UnityEngine;



public class CogSerializableTrap : CogSerializableObject
{
	protected string _trapPath;
	public string TrapPath {
		get { return _trapPath; }
		set { _trapPath = value; }
	}
	
	protected int _duration;
	public int Duration {
		get { return _duration; }
		set { _duration = value; }
	}
	
	protected int _age;
	public int Age {
		get { return _age; }
		set { _age = value; }
	}
	
	protected Vector2 _tile;
	public Vector2 Tile {
		get { return _tile; }
		set { _tile = value; }
	}
	
	public CogSerializableTrap() : base()
	{
	}
	
	public CogSerializableTrap(CogTrapTile trapTile) : base()
	{
		_trapPath = trapTile.TrapPath;
		_duration = trapTile.duration;
		_age = trapTile.Age;
		_tile = trapTile.CurrentTile;
	}
}
