/*
 * Tests how unit animations and avatars are loaded through the asset controller from bundles
 * downloaded from the CDN or kept in a local cache. Start restarts the game and waits for the menu
 * music to play, which needs its own download. It then clears _downloads and listens for download
 * start and finish notifications, so only downloads caused by the test are recorded.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AssetBundleTests
	{
		/// <summary>
		/// Filled by the listeners added in Start, in the order the notifications arrive.
		/// </summary>
		List<string> _downloads = new List<string>();

		void Start()
		{
			Game.Start();
			Game.Until(() => SoundTests.Music().isPlaying, "the menu music's download");
			_downloads.Clear();
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDownloadingStarted", d => _downloads.Add("started"));
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogDownloadingFinished", d => _downloads.Add("finished"));
		}

		static void Loaded()
		{
			// Zero assets being loaded means every requested load has finished.
			Game.Until(() => CogAssetController.Instance.AssetsBeingLoaded == 0, "the assets");
		}

		[Fact]
		public void AUnitAnimationIsDownloadedFromTheCdnOnceAndThenComesFromTheCache()
		{
			Start();
			// The unit's data is loaded before its animations are pooled; the pooling call is
			// expected to report 1.
			CogDataManager.GetUnitDataFromAssetFile("daggan_hammerhold");
			Assert.Equal(1, CogAssetController.Instance.CreatePooledUnitAnimations(new List<long> { 1 }));
			Loaded();
			Assert.NotNull(CogAssetController.Instance.GetAnimationFromPool("biped").GetComponent<SmoothMoves.BoneAnimation>());
			// The prefab differs from the Resources one, which shows it came from the downloaded
			// bundle.
			Assert.NotSame(Resources.Load("Units/Prefabs/biped"), CogAssetController.Instance.GetAnimationPrefab("biped", null));
			Assert.Equal(new[] { "started", "finished" }, _downloads);
			string cache = Path.Combine(Application.persistentDataPath, "Cache");
			Start();
			Directory.Move(cache, Path.Combine(Application.persistentDataPath, "Cache"));
			CogAssetController.Instance.CreatePooledUnitAnimations(new List<long> { 1 });
			Loaded();
			Assert.NotNull(CogAssetController.Instance.GetAnimationFromPool("biped"));
			// The second load must not download anything.
			Assert.Empty(_downloads);
		}

		[Fact]
		public void AnAvatarThatIsNotOnTheCdnIsLoadedFromResources()
		{
			Start();
			Assert.Equal(1, CogAssetController.Instance.RegisterAvatarAsset("daggan_hammerhold"));
			Assert.False(CogAssetController.Instance.HasAssetsForAvatar("daggan_hammerhold"));
			Loaded();
			// the CDN was asked and had no bundle: the avatar kept is the Resources texture of that name
			Assert.Equal(new[] { "started", "finished" }, _downloads);
			// Reads the controller's private avatar dictionary through reflection to see which
			// texture was kept.
			IDictionary avatars = (IDictionary)typeof(CogAssetController).GetField("_avatarDictionary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CogAssetController.Instance);
			Assert.Same(Resources.Load("Avatars/daggan_hammerhold", typeof(Texture2D)), avatars["Avatars/daggan_hammerhold"]);
		}
	}
}
