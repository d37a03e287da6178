/*
 * On destruction, asks the asset controller to remove the texture at Path.
 */
using UnityEngine;

public class CogSpriteCollectionUnloader : CogMonoBehaviour
{
	public string Path;

	protected override void OnDestroy()
	{
		CogAssetController.Instance.RemoveTexture(Path);
		base.OnDestroy();
	}
}
