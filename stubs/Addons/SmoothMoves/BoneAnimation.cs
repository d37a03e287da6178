// Stand-in for SmoothMoves' BoneAnimation: a plain component keeping its clips, bones, atlases and playing clip, drawing nothing.
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
	[RequireComponent(typeof(Animation))]
	public class BoneAnimation : MonoBehaviour
	{
		public AnimationClipSM_Lite[] mAnimationClips = new AnimationClipSM_Lite[0];
		public AnimationBone[] mBoneSource = new AnimationBone[0];
		public Material[] mMaterialSource = new Material[0];
		public Color mMeshColor = Color.white;
		public TextureAtlas[] textureAtlases = new TextureAtlas[0];
		public BoneAnimationData animationData = new BoneAnimationData();

		private readonly Dictionary<string, AnimationStateSM> _states = new Dictionary<string, AnimationStateSM>();
		private string _playing;

		// The state of a clip of this animation, null when it has no such clip.
		public AnimationStateSM this[string name]
		{
			get
			{
				if (!AnimationClipExists(name))
				{
					return null;
				}
				if (!_states.ContainsKey(name))
				{
					_states[name] = new AnimationStateSM();
				}
				return _states[name];
			}
		}

		public bool AnimationClipExists(string name)
		{
			return System.Array.Exists(mAnimationClips, c => c.animationName == name);
		}

		public void Play(string name)
		{
			_playing = name;
		}

		/// <summary>
		/// A clip asked for while another is playing is dropped here and never plays after it,
		/// unlike a real queued play.
		/// </summary>
		public void PlayQueued(string name)
		{
			if (_playing == null)
			{
				_playing = name;
			}
		}

		/// <summary>
		/// fadeLength is ignored, so the switch is immediate.
		/// </summary>
		public void CrossFade(string name, float fadeLength)
		{
			_playing = name;
		}

		public void Stop()
		{
			_playing = null;
		}

		public bool IsPlaying(string name)
		{
			return _playing == name;
		}

		// The bone's Transform, a child of that name, made when missing.
		public Transform GetBoneTransform(string boneName)
		{
			foreach (Transform t in GetComponentsInChildren<Transform>(true))
			{
				if (t.name == boneName)
				{
					return t;
				}
			}
			Transform bone = new GameObject(boneName).transform;
			bone.SetParent(transform, false);
			return bone;
		}

		public void SetMeshColor(Color color)
		{
			mMeshColor = color;
		}

		#region Drawing only: nothing to do
		public void HideBone(string boneName, bool hide)
		{
		}

		public void SwapTexture(string originalAtlasName, string originalTextureName, string replacementAtlasName, string replacementTextureName)
		{
		}

		public void SwapBoneTexture(string boneName, string originalAtlasName, string originalTextureName, string replacementAtlasName, string replacementTextureName)
		{
		}

		public void RestoreBoneTexture(string boneName)
		{
		}

		public void RestoreTextures()
		{
		}

		public void SwapMaterial(Material originalMaterial, Material replacementMaterial)
		{
		}
		#endregion
	}

	public class AnimationStateSM
	{
		public float speed = 1f;
		public float length = 1f;
	}

	public class AnimationClipSM_Lite
	{
		public string animationName;
		public AnimationClipBone_Lite[] bones = new AnimationClipBone_Lite[0];
	}

	public class AnimationClipBone_Lite
	{
		public int boneDataIndex;
	}

	public class AnimationBone
	{
		public string boneName;
		public int boneDataIndex;
		public int materialIndex;
		public BoneAnimation boneAnimation;
	}

	public class BoneAnimationData
	{
		public TextureAtlasDictionary textureAtlasDictionary = new TextureAtlasDictionary();
	}

	public class TextureAtlasDictionary : Dictionary<string, TextureAtlas>
	{
		public Dictionary<string, TextureAtlas> ToDictionary()
		{
			return new Dictionary<string, TextureAtlas>(this);
		}
	}
}
