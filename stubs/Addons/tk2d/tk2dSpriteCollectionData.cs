// Stand-in for 2D Toolkit's sprite collections: a plain component on its own object, holding no art.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dRuntime.SpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		return new GameObject("SpriteCollection").AddComponent<tk2dSpriteCollectionData>();
	}
}

namespace tk2dRuntime
{
	public class SpriteCollectionSize
	{
		public static SpriteCollectionSize Explicit(float orthoSize, float targetHeight)
		{
			return new SpriteCollectionSize();
		}
	}
}
