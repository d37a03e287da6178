/*
 * Binds the in-game options dialog's sound, music and forfeit buttons to handlers when it starts,
 * and keeps the sound and music labels in step with the mute flags on the sound controller. Each
 * toggle flips its flag and then rewrites both labels, while forfeit opens the forfeit dialog
 * window.
 */
using UnityEngine;

public class CogInGameOptionsController : CogMonoBehaviour {
	private CogButton forfeitButton;

	protected override void Start () {
		base.Start();

		// bind button click to this controller
		var soundButton = CogTransform.FindChild("DialogBox/SoundButton").GetComponent<CogButton>();
		soundButton.ButtonPressedEvent += OnSoundChanged;
		
		var musicButton = CogTransform.FindChild("DialogBox/MusicButton").GetComponent<CogButton>();
		musicButton.ButtonPressedEvent += OnMusicChanged;
		
		forfeitButton = CogTransform.FindChild("DialogBox/ForfeitButton").GetComponent<CogButton>();
		forfeitButton.ButtonPressedEvent += OnForfeitButtonPressed;
		
		// In a tutorial game the forfeit button is disabled, though its press handler stays bound.
		if( CogGameManager.Instance.TutorialGame )
			forfeitButton.SetEnabled( false, false );
		
		SetAudioStatus();
		SetForfeitStatus();
	}
	
	/// <summary>
	/// A muted channel shows "options.disabled" and an unmuted one "options.enabled", both looked
	/// up in the Game language file.
	/// </summary>
	private void SetAudioStatus(){
		var soundLabel = CogTransform.FindChild("DialogBox/SoundButton/Label").GetComponent<CogTextMesh>();
		if(CogSoundController.Instance.Muted) {
			soundLabel.SetText("options.disabled", LocalizationSettings.LanguageFiles.Game);
		} else {
			soundLabel.SetText("options.enabled", LocalizationSettings.LanguageFiles.Game);
		}
		
		var musicLabel = CogTransform.FindChild("DialogBox/MusicButton/Label").GetComponent<CogTextMesh>();
		if(CogSoundController.Instance.MusicMuted) {
			musicLabel.SetText("options.disabled", LocalizationSettings.LanguageFiles.Game);
		} else {
			musicLabel.SetText("options.enabled", LocalizationSettings.LanguageFiles.Game);
		}
	}
	
	private void SetForfeitStatus(){
		CogTextMesh hintText = CogTransform.FindChild("DialogBox/ForfeitHint").GetComponent<CogTextMesh>();
		// The hint is hidden whatever the game state.
		hintText.gameObject.SetActive(false);
	}
	
	private void OnSoundChanged(CogButton source){
		CogSoundController.Instance.Muted = !CogSoundController.Instance.Muted;
		SetAudioStatus();
	}
	
	private void OnMusicChanged(CogButton source){
		CogSoundController.Instance.MusicMuted = !CogSoundController.Instance.MusicMuted;
		SetAudioStatus();
	}
	
	private void OnForfeitButtonPressed(CogButton source){
		CogWindowController.Instance.OpenWindow("Menus/CurrentGames/ForfeitDialog", true, false);		
	}
	
}
