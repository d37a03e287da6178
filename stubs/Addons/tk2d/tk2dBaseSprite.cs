// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite and its kinds): plain components keeping their values, drawing nothing.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	private static readonly Dictionary<string, int> _spriteIds = new Dictionary<string, int>();

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int spriteId;

	public bool Awoken { get; private set; }

	protected virtual void Awake()
	{
		Awoken = true;
	}

	// No collections are loaded: each sprite name gets its own id, the same every time.
	public int GetSpriteIdByName(string name)
	{
		int id;
		if (!_spriteIds.TryGetValue(name, out id))
		{
			id = _spriteIds[name] = _spriteIds.Count;
		}
		return id;
	}

	public void SwitchCollectionAndSprite(tk2dSpriteCollectionData newCollection, int newSpriteId = 0)
	{
		spriteId = newSpriteId;
	}

	// A blank sprite is one unit square.
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, scale);
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		return new tk2dSpriteDefinition();
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50f, 50f);
}

public class tk2dClippedSpriteSample : tk2dBaseSprite
{
	public Vector2 clipBottomLeft = Vector2.zero;
	public Vector2 clipTopRight = Vector2.one;
}

public class tk2dSpriteDefinition
{
	public Vector3[] boundsData = { Vector3.zero, Vector3.one };
	public Vector2 texelSize = Vector2.one;
}
