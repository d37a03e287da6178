/*
 * Stores a map object's X/Y offset and X/Y scale modifier as four fields, each with a plain
 * property that reads and writes it directly. Offsets start at 0 and scale modifiers at 1.
 */
using UnityEngine;

public class CogMapObject : CogMonoBehaviour {

	protected float _xOffset      = 0;
	protected float _yOffset      = 0;
	protected float _xScaleModifier      = 1;
	protected float _yScaleModifier      = 1;

	//***************************************************************
	// PUBLIC INTERFACE
	// 
	// Getters
	//***************************************************************
	public float XOffset
	{ 
		// Any float is stored as given, including zero or negative values, because none of these
		// setters clamps or checks its input.
		set
		{
			_xOffset = value;
		}
		
		get
		{
			return _xOffset;
		}
	}
	
	public float YOffset
	{ 
		set
		{
			_yOffset = value;
		}
		
		get
		{
			return _yOffset;
		}
	}
	
	public float XScaleModifier
	{ 
		set
		{
			_xScaleModifier = value;
		}
		
		get
		{
			return _xScaleModifier;
		}
	}
	
	public float YScaleModifier
	{ 
		set
		{
			_yScaleModifier= value;
		}
		
		get
		{
			return _yScaleModifier;
		}
	}
}
