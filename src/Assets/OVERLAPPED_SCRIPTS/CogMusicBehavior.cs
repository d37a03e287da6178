/*
 * Plays background music through the attached AudioSource. A clip assigned in the inspector is
 * played at once. Otherwise the named bundled clip is registered with CogAssetController and
 * polled every 0.1 seconds before playing. Nothing plays when there is no clip and the name is
 * empty.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class CogMusicBehavior : CogMonoBehaviour
{
	public AudioClip musicClip;
	public string BundledClipName = "CONQUEST_Main Menu_2";
	private string _bundleName = "BkdMusic";
	
	protected override void Start()
	{
		base.Start();
		
		if (musicClip != null)
		{
			PlayClip();
		}
		else if (!string.IsNullOrEmpty(BundledClipName))
		{
			StartCoroutine(RegisterClip());
		}
	}
	
	private IEnumerator RegisterClip()
	{
		// request bundled music if assigned
		CogAssetController.Instance.RegisterMusicAsset(BundledClipName);
		
		// Polling stops as soon as the clip is available, or when no assets are loading at all, so
		// the wait cannot outlast the loader.
		while (CogAssetController.Instance.AssetsBeingLoaded > 0 && !CogAssetController.Instance.HasMusic(BundledClipName))
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		// Passes the bundled name together with a "Music/"-prefixed path built from the same name.
		SetClipAndPlay(CogAssetController.Instance.GetMusicAsset(BundledClipName, "Music/" + BundledClipName));
	}
	
	private void SetClipAndPlay(AudioClip clip)
	{
		musicClip = clip;
		PlayClip();
	}
	
	private void PlayClip()
	{
		CogSoundController.Instance.PlayMusic(GetComponent<AudioSource>(), musicClip, true);
	}
}
