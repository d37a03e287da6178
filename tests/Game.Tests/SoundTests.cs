/*
 * Tests the menu music and sound settings. The menu track fades in from volume 0 to 1. A new track
 * on another source waits until the old one has faded out. Muting sets the playing music's volume
 * to 0 and saves 0 in both sound preferences. Dealing the first hand must not log an empty sound
 * bank.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SoundTests
	{
		// the menu level's music
		internal static AudioSource Music()
		{
			// The object named Music holds the audio source of the menu level.
			return UnityEngine.StandIn.Player.Find("Music").GetComponent<AudioSource>();
		}

		[Fact]
		public void TheMenuPlaysTheMainMenuTrackFadingIn()
		{
			Game.Start();
			AudioSource source = Music();
			Game.Until(() => source.isPlaying, "the menu track");
			Assert.Same(Resources.Load("Music/CONQUEST_Main Menu_2", typeof(AudioClip)), source.clip);
			// The track starts silent and reaches full volume within 2.
			Assert.Equal(0, source.volume);
			Game.Until(() => source.volume == 1, "the fade in", 2);
		}

		// the game plays its sound effects from clips: dealing the first hand plays the deal sound bank, which is not empty
		[Fact]
		public void TheDealtHandPlaysItsSoundFromAClip()
		{
			// Logged captures the console while the combat scene opens, so the assert checks the
			// text the game wrote.
			Assert.DoesNotContain("Sound bank is empty", StoreTests.Logged(() => CombatTests.Open()));
		}

		[Fact]
		public void ANewTrackFadesTheOldOutAndMutingSilencesAndIsSaved()
		{
			Game.Start();
			AudioSource menu = Music();
			Game.Until(() => menu.isPlaying && menu.volume == 1, "the first track");
			AudioSource battle = new GameObject("Battle Music").AddComponent<AudioSource>();
			CogSoundController.Instance.PlayMusic(battle, new AudioClip(), true);
			Game.Run(0.5f);
			// Half a second in, the new source has not started; it plays only once the menu track
			// has faded out, which leaves the menu volume at 0.
			Assert.False(battle.isPlaying);
			Game.Until(() => battle.isPlaying && battle.volume == 1, "the second track");
			Assert.Equal(0, menu.volume);
			CogSoundController.Instance.MusicMuted = true;
			// Muting silences the playing track at once.
			Assert.Equal(0, battle.volume);
			CogNotificationController.Instance.SendNotification(CogConstants.SOUND_BUTTON_PRESSED);
			CogSoundController.PlaySound(menu);
			// With music muted, PlaySound starts the menu source but keeps its volume at 0.
			Assert.Equal((0f, true), (menu.volume, menu.isPlaying));
			// After the mute and the sound-button notification, both saved preferences read 0.
			Assert.Equal((0, 0), (PlayerPrefs.GetInt("cogMusicEnabled"), PlayerPrefs.GetInt("cogSoundEffectsEnabled")));
		}
	}
}
