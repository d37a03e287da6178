/*
 * Plays combat sound effects and background music through one static instance, and keeps the
 * sound-effect and music on/off settings in save data. Setting Muted or MusicMuted writes the flag
 * (1 for on, 0 for off) and reapplies the music volume through RefreshAudio; Awake restores both
 * flags from save data when a key exists. The static PlaySound overloads play effects at zero
 * volume while effects are muted or a game phase is loading, and the array form picks a random
 * clip. PlayMusic stores the next source and clip, optionally tweens Volume down to 0, then
 * PlayNextMusic swaps sources and tweens Volume back up to 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CogSoundController : CogMonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; Instance returns this field, so it stays null until an instance has
	/// woken.
	/// </summary>
	private static CogSoundController instance;
	private bool _muted;
	private bool _musicMuted;
	private static float DEFAULT_MUSIC_VOLUME = 1.0f;
	/// <summary>
	/// Applies only to the music source; sound effects take their volume per call.
	/// </summary>
	private float _volume = DEFAULT_MUSIC_VOLUME;
	private AudioSource musicSource;
	private AudioSource _nextSource;
	private AudioClip _nextClip;

	public AudioClip[] attackGun;
	public AudioClip[] attackBlade;
	public AudioClip[] attackClaw;
	public AudioClip[] attackBlunt;
	public AudioClip[] attackMagic;
	public AudioClip[] attackFire;
	public AudioClip[] attackImpactGunVsArmor;
	public AudioClip[] attackImpactGunVsBone;
	public AudioClip[] attackImpactGunVsCloth;
	public AudioClip[] attackImpactGunVsStone;
	public AudioClip[] attackImpactGunVsWood;
	public AudioClip[] attackImpactBladeVsArmor;
	public AudioClip[] attackImpactBladeVsBone;
	public AudioClip[] attackImpactBladeVsCloth;
	public AudioClip[] attackImpactBladeVsStone;
	public AudioClip[] attackImpactBladeVsWood;
	public AudioClip[] attackImpactClawVsArmor;
	public AudioClip[] attackImpactClawVsBone;
	public AudioClip[] attackImpactClawVsCloth;
	public AudioClip[] attackImpactClawVsStone;
	public AudioClip[] attackImpactClawVsWood;
	public AudioClip[] attackImpactBluntVsArmor;
	public AudioClip[] attackImpactBluntVsBone;
	public AudioClip[] attackImpactBluntVsCloth;
	public AudioClip[] attackImpactBluntVsStone;
	public AudioClip[] attackImpactBluntVsWood;
	public AudioClip[] attackImpactMagicVsArmor;
	public AudioClip[] attackImpactMagicVsBone;
	public AudioClip[] attackImpactMagicVsCloth;
	public AudioClip[] attackImpactMagicVsStone;
	public AudioClip[] attackImpactMagicVsWood;
	public AudioClip[] attackImpactFireVsArmor;
	public AudioClip[] attackImpactFireVsBone;
	public AudioClip[] attackImpactFireVsCloth;
	public AudioClip[] attackImpactFireVsStone;
	public AudioClip[] attackImpactFireVsWood;
	public AudioClip[] genericDeath;
	public AudioClip[] elfDeath;
	public AudioClip[] dwarfDeath;
	public AudioClip[] undeadDeath;
	public AudioClip[] criticalHit;
	public AudioClip[] enhancements;
	public AudioClip[] dealCards;
	public AudioClip heroMineralCollection;
	public AudioClip noAP;
	public AudioClip spawnSound;
	public AudioClip turnStartSound;
	public AudioClip[] selection;
	public AudioClip cardBurn;
	public AudioClip cardOpenRare;

	public static CogSoundController Instance
	{
		get
		{
			return instance;
		}
	}

	public bool Muted
	{
		get
		{
			return _muted;
		}

		set
		{
			_muted = value;

			// The save key holds the enabled state, so the stored value is the inverse of the
			// flag: muted writes 0.
			int data = 1;
			if(_muted) {
				data = 0;
			}
			CogUtil.WriteSaveDataInt("cogSoundEffectsEnabled", data);
			RefreshAudio();
		}
	}

	public bool MusicMuted
	{
		get
		{
			return _musicMuted;
		}

		set
		{
			_musicMuted = value;

			int data = 1;
			if(_musicMuted) {
				data = 0;
			}
			CogUtil.WriteSaveDataInt("cogMusicEnabled", data);
			RefreshAudio();
		}
	}

	/// <summary>
	/// HOTween animates this property by the name "Volume", and each tween step runs the setter, so
	/// RefreshAudio makes the music source follow the tween. Unlike the mute flags, it is not
	/// saved.
	/// </summary>
	public float Volume
	{
		get
		{
			return _volume;
		}

		set
		{
			_volume = value;
			RefreshAudio();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		instance = this;

		//Check if the game has saved settings for sound and music
		if(PlayerPrefs.HasKey("cogSoundEffectsEnabled")) {
			// Goes through the property, so the value read is written back to save data and
			// RefreshAudio runs.
			Muted = CogUtil.ReadSaveDataInt("cogSoundEffectsEnabled") == 0 ? true : false;
		}
		if(PlayerPrefs.HasKey("cogMusicEnabled")) {
			MusicMuted = CogUtil.ReadSaveDataInt("cogMusicEnabled") == 0 ? true : false;
		}
	}

	protected override void Start()
	{
		base.Start();

		//Register for the mute button press in the toolbar
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, CogConstants.SOUND_BUTTON_PRESSED, MuteUnmuteSound);
	}

	//Utility sound play method for array of AudioClips
	public static void PlaySound(AudioClip[] audioClips)
	{
		if(audioClips == null || audioClips.Length < 1) {
			Debug.LogWarning("Could not correctly pick sound from sound bank to play. Sound bank is empty.");
			return;
		}

		// The integer Random.Range excludes its upper bound, so a bank of 3 clips yields index 0,
		// 1 or 2.
		AudioClip clipToPlay = audioClips[Random.Range(0, audioClips.Length)];
		if(clipToPlay != null) {
			PlaySound(clipToPlay, default(Vector3), 1.0f);
		}
	}

	//Utility sound play method for single AudioClip
	public static void PlaySound(AudioClip audioClip, Vector3 location = new Vector3(), float volume = 1.0f)
	{
		// A muted sound is still played through PlayClipAtPoint, only at volume 0.
		if(Instance.Muted == true) {
			volume = 0.0f;
		}
	    
		if(CogGamePhaseController.Instance != null && CogGamePhaseController.Instance.Loading == true) {
			volume = 0.0f;
		}
		
		if(audioClip != null) {
			try {
				AudioSource.PlayClipAtPoint(audioClip, location, volume);
			}
			catch(System.Exception e) {
				Debug.LogError("Error playing sound: " + e.Message);
			}
		}
	}

	public static void PlaySound(AudioSource audioSource, float volume = 1.0f)
	{
		if(Instance.Muted) {
			volume = 0.0f;
		}
		
		if(CogGamePhaseController.Instance != null && CogGamePhaseController.Instance.Loading == true) {
			volume = 0.0f;
		}
		
		try {
			// The source keeps this volume afterwards, so a call made while muted leaves it at 0.
			audioSource.volume = volume;
			audioSource.Play();
		}
		catch(System.Exception e) {
			Debug.LogError("Error playing sound: " + e.Message);
		}
	}
	
    public void PlayMusic(AudioSource newSource, AudioClip newClip = null, bool fade = true)
	{
		// Passing the current source returns early, even when a different clip is given.
		if(newSource == musicSource) {
			return;
		}
		
		_nextClip = newClip;
		_nextSource = newSource;
		
		//if there currently is music playing fade it out first
		if(fade && musicSource != null) {
			// PlayNextMusic reads _nextSource and _nextClip only when the 1-second fade completes,
			// so a second call during the fade replaces the pending pair.
			TweenParms parms = new TweenParms().Prop("Volume", 0.0f).OnComplete(PlayNextMusic);
			HOTween.To(this, 1.0f, parms);
		}
		else {
			PlayNextMusic();
		}
	}
	
	public void FadeMusic(float targetVolume = 0.0f, float duration = 1.0f)
	{
		TweenParms parms = new TweenParms().Prop("Volume", targetVolume);
		HOTween.To(this, duration, parms);
	}
	
	public void PlayNextMusic()
	{
		// The old source is stopped only when a different one takes over.
		if(musicSource != null && musicSource != _nextSource) {
			musicSource.Stop();
		}
		musicSource = _nextSource;
	
		if(musicSource != null) {
			// The fade-in always starts at 0 and ends at 1, whatever Volume was before.
			Volume = 0.0f;

			TweenParms parms = new TweenParms().Prop("Volume", 1.0f);
			HOTween.To(this, 1.0f, parms);
		}
		
		// With no clip given, the new source is adopted and faded in but not started.
		if(musicSource != null && _nextClip != null) {
			musicSource.clip = _nextClip;
			musicSource.Play();
		}
		
		// Cleared so a later fade completion cannot reuse this pair.
		_nextSource = null;
		_nextClip = null;
	}
	
	private void RefreshAudio()
	{
		if(musicSource != null) {
			// MusicMuted forces 0 without touching _volume, so unmuting restores the previous
			// level.
			musicSource.volume = MusicMuted ? 0.0f : _volume;
		}
	}

	private void MuteUnmuteSound(Dictionary<string, object> notificationData)
	{
		// Toggles sound effects only; music muting is unchanged.
		Muted = !Muted;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		//Stop listening to notifications
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, CogConstants.SOUND_BUTTON_PRESSED, MuteUnmuteSound);
	}
}
