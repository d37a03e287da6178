using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AssetBundleTests
	{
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
			Game.Until(() => CogAssetController.Instance.AssetsBeingLoaded == 0, "the assets");
		}

		[Fact]
		public void AUnitAnimationIsDownloadedFromTheCdnOnceAndThenComesFromTheCache()
		{
			Start();
			CogDataManager.GetUnitDataFromAssetFile("daggan_hammerhold");
			Assert.Equal(1, CogAssetController.Instance.CreatePooledUnitAnimations(new List<long> { 1 }));
			Loaded();
			Assert.NotNull(CogAssetController.Instance.GetAnimationFromPool("biped").GetComponent<SmoothMoves.BoneAnimation>());
			Assert.NotSame(Resources.Load("Units/Prefabs/biped"), CogAssetController.Instance.GetAnimationPrefab("biped", null));
			Assert.Equal(new[] { "started", "finished" }, _downloads);
			string cache = Path.Combine(Application.persistentDataPath, "Cache");
			Start();
			Directory.Move(cache, Path.Combine(Application.persistentDataPath, "Cache"));
			CogAssetController.Instance.CreatePooledUnitAnimations(new List<long> { 1 });
			Loaded();
			Assert.NotNull(CogAssetController.Instance.GetAnimationFromPool("biped"));
			Assert.Empty(_downloads);
		}

		[Fact]
		public void ArtThatIsNotOnTheCdnFallsBackToABlankPlaceholderFromResources()
		{
			Start();
			Assert.Equal(1, CogAssetController.Instance.RegisterAvatarAsset("daggan_hammerhold"));
			Loaded();
			Assert.True(CogAssetController.Instance.HasAssetsForAvatar("daggan_hammerhold"));
			Assert.NotNull(CogAssetController.Instance.LoadAvatarSpriteFromAssetBundle("Avatars/daggan_hammerhold"));
		}
	}
}
