// Stand-in for SmoothMoves' TextureAtlas asset: its texture names and material.
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
	public class TextureAtlas : ScriptableObject
	{
		public List<string> textureNames = new List<string>();
		public Material material = new Material();
	}
}
