/*
 * Loads texture atlases into this object's BoneAnimation through the shared asset controller, only
 * while playing, calling it from both Awake and Start.
 */
using UnityEngine;
using SmoothMoves;

public class CogLoadTextureAtlasesIntoBoneAnimationBehavior : CogMonoBehaviour {
	
	protected override void Awake() {
		base.Awake();
		
		LoadTextures();
	}
	
	protected override void Start() {
		base.Start();
		
		LoadTextures();
	}
	
	private void LoadTextures() {
		if (!Application.isPlaying) {
			return;
		}
		
		if (gameObject != null) {
			BoneAnimation boneAnimation = gameObject.GetComponent<BoneAnimation>();
			
			// Does nothing if the component or the controller instance is missing.
			if (boneAnimation != null && CogAssetController.Instance != null) {
				CogAssetController.Instance.LoadTextureAtlasesIntoBoneAnimation(boneAnimation);
			}
		}
	}
}
