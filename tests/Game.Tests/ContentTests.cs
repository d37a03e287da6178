/*
 * Checks how the content manager decodes synced content by type and keeps the local copy of a unit
 * apart from the server's revisions. Each test calls Start first, which resets the game and
 * subscribes _received to the content-received notification. Every answer to a fetch then lands in
 * _received in arrival order, and the tests wait on its count before reading the caches.
 */
using System.Collections.Generic;
using CogNetwork.CoreDataService;
using Xunit;

namespace Game.Tests
{
	public class ContentTests
	{
		/// <summary>
		/// One payload per content-received notification. xUnit builds a new class instance for
		/// each fact, so each test starts with an empty list.
		/// </summary>
		List<Dictionary<string, object>> _received = new List<Dictionary<string, object>>();

		void Start()
		{
			Game.Start();
			// This runs after Game.Start because Start nulls the game's static singleton fields. A
			// listener added before it would sit on an instance that Start drops.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", _received.Add);
		}

		[Fact]
		public void SyncedContentIsDecodedByTypeAndMissingKeysAreReported()
		{
			Start();
			AnalyticsTests.LoggedIn();
			Assert.True(CogDataUtil.FetchRequiredContent(new List<long> { 1, 13, 999 }));
			CogDataManager.Fetch(new List<TypeAndRevision> { new TypeAndRevision { contentTypeId = 17 }, new TypeAndRevision { contentTypeId = 18 } });
			// Two answers come back: one for the required-content fetch and one for the type
			// fetch. The first lists id 999, for which no content arrived.
			Game.Until(() => _received.Count == 2, "both answers");
			Assert.Equal(new List<long> { 999 }, _received[0]["failedContentIds"]);
			CogUnitData hero = CogDataManager.GetUnitData(1);
			Assert.IsType<CogHeroData>(hero);
			Assert.Equal(("daggan_hammerhold", 1), (hero.CardID, hero.Revision));
			Assert.Equal(CogConstants.CardType.Spell, CogDataManager.GetSpellData(13).CardType);
			Assert.Equal(811, Assert.Single(CogDataManager.GetLevelsForCampaign(Assert.Single(CogDataManager.GetCampaigns()))).id);
		}

		[Fact]
		public void ResourcesCopiesAreRevisionZeroAndTheServersRevisionsAreKeptApart()
		{
			Start();
			CogUnitData local = CogDataManager.GetUnitDataFromAssetFile("daggan_hammerhold");
			// Before any server revision arrives, the plain lookup returns the copy read from the
			// asset file.
			Assert.Same(local, CogDataManager.GetUnitData(1));
			Assert.Equal(501, CogDataManager.GetAbilityData("ABILITY:hammer_strike").id);
			CogDataManager.FetchSpecificVersions(new Dictionary<long, int> { { 1, 1 }, { 2, 7 } });
			Game.Until(() => _received.Count == 1, "the answer");
			Assert.Equal(new List<long> { 1 }, _received[0]["contentIds"]);
			// Only id 1 came back from the versioned fetch. Revision 0 still resolves to the local
			// copy, the plain lookup now gives revision 1, and id 2 at revision 7 stays absent.
			Assert.Same(local, CogDataManager.GetUnitData(1, 0));
			Assert.Equal(1, CogDataManager.GetUnitData(1).Revision);
			Assert.False(CogDataManager.HasUnitData(2, 7));
		}
	}
}
