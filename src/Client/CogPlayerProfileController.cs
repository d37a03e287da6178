/*
 * Drives a player profile screen: six info tabs, plus three option pages (stats, favorites, recent
 * matches) inside the player-info tab, all switched by notifications. Start caches child
 * transforms and labels, registers listeners, picks the opening tab and sends a profile request
 * for the logged-in user. RequestPlayerProfile hides the content and shows a loading label.
 * OnProfileRetrieved then either fills labels through RefreshPlayerInfo and re-shows the
 * remembered tab, or shows an error that keeps every tab hidden. OnProfileRequested and
 * OnRankProfileRequested must run before a response arrives, since _loadingId and
 * _requestingRankProfile decide which response is accepted and which stats panel receives it.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.AccountService;
using CogNetwork.Shared;
using CogNetwork.GameService;

public class CogPlayerProfileController : CogMonoBehaviour {
	public enum ProfilePages {
		PlayerInfo = 0,
		Rankings = 1,
		Talents = 2,
		Guilds = 3,
		Friends = 4,
		Achievements = 5
	};
	public enum OptionPages {
		Stats = 0,
		Favorites = 1,
		RecentMatches = 2
	};
	/// <summary>
	/// Remembered so RefreshTab can re-show the same tab once a profile response arrives.
	/// </summary>
	private ProfilePages _currentInfoTab = ProfilePages.PlayerInfo;
	private OptionPages _currentOptionsPage = OptionPages.Stats;
	/// <summary>
	/// True after a rankings-view request. It routes stats, experience and level to the rankings
	/// panel. OnProfileRequested and any SwitchTab to a tab other than Rankings reset it.
	/// </summary>
	private bool _requestingRankProfile = false;
	/// <summary>
	/// Set by a failed profile response. While true, SwitchTab hides every tab and returns early.
	/// The next successful response clears it.
	/// </summary>
	private bool _errorShowing = false;
	/// <summary>
	/// Written only when the logged-in player's own profile loads. UpdateTalents does nothing while
	/// this is null.
	/// </summary>
	protected List<FactionExperience> _factionExperience;
	/// <summary>
	/// Own profile's ranking, used to pick rank icons for the player and talents avatars.
	/// </summary>
	protected int _ranking;
	// Content labels
	private CogTextMesh _playerNameLabel;
	private CogTextMesh _experienceLabel;
	private CogTextMesh _levelLabel;
	private CogTextMesh _friendExperienceLabel;
	private CogTextMesh _friendLevelLabel;
	private CogTextMesh _goldLabel;
	private CogTextMesh _gemLabel;
	private CogTextMesh _loadingLabel;
	private CogTextMesh _resultsLabel;
	// selected friend
	private Friend _selectedFriend;
	// Content containers
	private Transform _playerInfoContent;
	private Transform _rankingsContent;
	private Transform _talentsContent;
	private Transform _guildsContent;
	private Transform _friendsContent;
	private Transform _achievementsContent;
	private Transform _playerStatsContent;
	private Transform _friendStatsContent;
	private Transform _rankingStatsContent;

	private Transform _playerFavoritesContent;
	private Transform _playerResultsContent;
	/// <summary>
	/// Public, but Start overwrites it with the DragArea found under the Results container.
	/// </summary>
	public CogDragArea _completedGamesDragArea;
	// Rank Profile Name
	private string _rankProfileName = "N/A";
	/// <summary>
	/// User id whose profile response is awaited. RefreshPlayerInfo ignores responses for any other
	/// id, and -1 means no id has been set yet.
	/// </summary>
	private long _loadingId = -1;
	/// <summary>
	/// Card id awaiting a content fetch. OnContentReceived reads it, so a newer request replaces an
	/// older pending one.
	/// </summary>
	private long _requestedCardId = -1;
	protected override void Start() {
		base.Start();

		// Chained FindChild lookups assume this exact child hierarchy. A missing child yields
		// null, and the next chained call throws NullReferenceException.
		_friendsContent = CogTransform.FindChild("FriendsContent");
		_playerNameLabel = CogTransform.FindChild("PlayerContent").FindChild("Avatar").FindChild("Scaler").FindChild("LabelPlayerName").GetComponent<CogTextMesh>();

		_playerInfoContent = CogTransform.FindChild("PlayerContent");
		_rankingsContent = CogTransform.FindChild("RankingsContent");
		_talentsContent = CogTransform.FindChild("TalentsContent");
		_guildsContent = CogTransform.FindChild("GuildsContent");
		_achievementsContent = CogTransform.FindChild("AchievementsContent");

		_experienceLabel = _playerInfoContent.FindChild("MessageWindow").FindChild("Account").FindChild("LabelExperienceCount").GetComponent<CogTextMesh>();
		_levelLabel = _playerInfoContent.FindChild("MessageWindow").FindChild("Account").FindChild("LabelLevelCount").GetComponent<CogTextMesh>();
		_goldLabel = _playerInfoContent.FindChild("MessageWindow").FindChild("Account").FindChild("LabelGoldCount").GetComponent<CogTextMesh>();
		_gemLabel = _playerInfoContent.FindChild("MessageWindow").FindChild("Account").FindChild("LabelGemCount").GetComponent<CogTextMesh>();
		_loadingLabel = CogTransform.FindChild("LoadingLabel").GetComponent<CogTextMesh>();

		_friendExperienceLabel = _friendsContent.FindChild("SelectedFriend").FindChild("AcceptedFriendContent").FindChild("LabelExperienceCount").GetComponent<CogTextMesh>();
		_friendLevelLabel = _friendsContent.FindChild("SelectedFriend").FindChild("AcceptedFriendContent").FindChild("LabelLevelCount").GetComponent<CogTextMesh>();

		_playerStatsContent = _playerInfoContent.FindChild("MessageWindow").FindChild("Stats");
		_friendStatsContent = _friendsContent.FindChild("FriendStats");
		_rankingStatsContent = _rankingsContent.FindChild("RankingStats");

		// Twelve listeners are registered here. OnDestroy removes each of them.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "PlayerInfo", OnPlayerInfoTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Rankings", OnRankingsTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Talents", OnTalentsTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Guilds", OnGuildsTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Friends", OnFriendsTabSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Achievements", OnAchievementsTabSelected);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Stats", OnStatsOptionSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "Favorites", OnFavoritesOptionSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "RecentMatches", OnRecentMatchesOptionSelected);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogViewFriendRequest", OnProfileRequested);
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogViewRankingRequest", OnRankProfileRequested);


		// These lookups must come before SwitchOption below, which toggles the favorites and
		// results containers.
		_playerFavoritesContent = CogTransform.FindChild("PlayerContent").FindChild("MessageWindow").FindChild("Favorites");
		_playerResultsContent = CogTransform.FindChild("PlayerContent").FindChild("MessageWindow").FindChild("Results");
		_completedGamesDragArea = _playerResultsContent.FindChild("DragArea").GetComponent<CogDragArea>();
		_resultsLabel = _playerResultsContent.FindChild("ResultsLabel").GetComponent<CogTextMesh>();

		// Only values 1 to 5 select a tab directly. For example, 3 casts to Guilds, while 0, 6
		// (the enum's name count) or a negative value falls back to PlayerInfo.
		int tab = CogWindowController.Instance.GetSubPageToLoad();
		if(tab > 0 && tab < System.Enum.GetNames(typeof(ProfilePages)).Length) {
			ProfilePages enumTab = (ProfilePages)tab;
			SwitchTab(enumTab);
		} else {
			SwitchTab(ProfilePages.PlayerInfo);
		}

		SwitchOption(OptionPages.Stats);

		if(CogLobbyChatGUIController.Instance != null) {
			CogLobbyChatGUIController.Instance.HideTab();
		}

		// Runs last. It hides the tab just shown and shows the loading label, and the tab
		// reappears through RefreshTab once the response arrives.
		RequestPlayerProfile();
	}
	/// <summary>
	/// Looks up the DivisionIcon sprite under the named content's avatar and sets its sprite by the
	/// name CogUtil returns for the id. Every caller in this class passes 1.
	/// </summary>
	protected void RefreshDivisionIcon(int divisionId, string contentName="PlayerContent")
	{	
		string divisionIcon = CogUtil.GetDivisionIconFromId(divisionId);
		tk2dSprite divisionIconSprite = CogTransform.FindChild(contentName).FindChild("Avatar").FindChild("Scaler").FindChild("AvatarContent").FindChild("RankIcons").FindChild("DivisionIcon").GetComponent<tk2dSprite>();
		divisionIconSprite.spriteId = divisionIconSprite.GetSpriteIdByName(divisionIcon);
	}
	/// <summary>
	/// Same as RefreshDivisionIcon but for the RankIcon sprite, reached with one slash-separated
	/// path instead of chained lookups.
	/// </summary>
	protected void RefreshRankIcon(int rank, string contentName="PlayerContent")
	{	
		string rankIcon = CogUtil.GetRankIconFromRank(rank);
		tk2dSprite rankIconSprite = CogTransform.FindChild(contentName + "/Avatar/Scaler/AvatarContent/RankIcons/RankIcon").GetComponent<tk2dSprite>();
		rankIconSprite.spriteId = rankIconSprite.GetSpriteIdByName(rankIcon);
	}
	/// <summary>
	/// -1 means the logged-in player. Without a player, it logs and returns before anything is
	/// hidden or sent.
	/// </summary>
	public void RequestPlayerProfile(long userId = -1)
	{
		if(userId == -1)
		{
			if(CogPlayerController.Instance.Player != null)
				userId = CogPlayerController.Instance.Player.UserId;
			else {
				Debug.LogWarning("[mg] Not logged in and requested profile");
				return;
			}
		}
		GetProfileRequest getProfileReq = new GetProfileRequest();
		getProfileReq.userId = userId;
		// Recorded before sending so RefreshPlayerInfo can match the response's userId against it.
		_loadingId = userId;
		CogNetworkController.Instance.Send(getProfileReq);
		// Content stays hidden and the loading label visible until OnProfileRetrieved succeeds. On
		// failure the label shows the error text instead.
		Hide();
		_loadingLabel.gameObject.SetActive(true);
	}
	/// <summary>
	/// Sends nothing itself. It only records which id the next profile response must carry and
	/// marks the view as a friend view. A missing userId leaves _loadingId as it was.
	/// </summary>
	private void OnProfileRequested(Dictionary<string, object> notificationData) {
		long userId = -1;
		if(notificationData.ContainsKey("userId")) {
			// The unboxing cast requires a boxed long. Any other boxed type throws
			// InvalidCastException.
			userId = (long)notificationData["userId"];
		}
		if(userId != -1) {
			_loadingId = userId;
		}
		_requestingRankProfile = false;
	}

	/// <summary>
	/// Like OnProfileRequested, but also captures the display name and marks the next response for
	/// the rankings panel.
	/// </summary>
	private void OnRankProfileRequested(Dictionary<string, object> notificationData) {
		long userId = -1;
		_rankProfileName = "N/A";
		if(notificationData.ContainsKey("username")) {
			_rankProfileName = ((string)notificationData["username"]);
		}
		if(notificationData.ContainsKey("userId")) {
			userId = (long)notificationData["userId"];
		}
		if(userId != -1) {
			_loadingId = userId;
		}
		_requestingRankProfile = true;
	}
	/// <summary>
	/// The "success" key is required. On failure, the "error" key is required too.
	/// </summary>
	private void OnProfileRetrieved(Dictionary<string, object> notificationData) {
		bool success = (bool)notificationData["success"];
		if(success) {
			_loadingLabel.gameObject.SetActive(false);
			_errorShowing = false;
			// RefreshPlayerInfo deactivates several containers. RefreshTab must follow it to
			// re-show the current tab and restore the rank icons.
			RefreshPlayerInfo(notificationData);
			RefreshTab();
		} else {
			string error = ((string)notificationData["error"]);
			_loadingLabel.SetPreParsedText("Could not load profile: " + error);
			_errorShowing = true;
		}
	}

	/// <summary>
	/// A null or negative id adds nothing. A card already in CogDataManager is built at once.
	/// Otherwise its content is fetched and built later in OnContentReceived.
	/// </summary>
	private void AddHeroCardToFavorites(long? requestedId)
    {
        if (null == requestedId || (requestedId.HasValue && requestedId.Value < 0))
            return;

		long heroId = requestedId.Value;
        CogItemData cardData = CogDataManager.GetCardData(heroId);

        if (null == cardData)
        {
            List<long> contentsToFetch = new List<long>(){heroId};
            
            // Removing before adding keeps exactly one registration, even if several fetches are
            // started before content arrives.
            CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);

            _requestedCardId = heroId;
            CogDataManager.Fetch(contentsToFetch);
        }
        else
        {
            CreateCard(cardData);
        }
    }

    /// <summary>
    /// One-shot handler: it unregisters itself, then builds the card for the latest requested id.
    /// </summary>
    private void OnContentReceived(Dictionary<string, object> notificationData)
    {
        CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotifyContentReceived", OnContentReceived);

		CreateCard(CogDataManager.GetCardData(_requestedCardId));
    }

	/// <summary>
	/// Instantiates a prefab by card type: Hero and Component have their own prefabs, and every
	/// other type uses the spell card. It then initialises the card as a display-only instance,
	/// parents it under the favorites HeroCard slot at half scale, and shows its selection frame
	/// without arrows.
	/// </summary>
	private CogCardGUIController CreateCard(CogItemData data) {
		string path = string.Empty;

		if(data.CardType == CogConstants.CardType.Hero)
			path = "Gui/HeroCard";
		else if(data.CardType == CogConstants.CardType.Component)
			path = "Gui/ComponentCard";
		else
			path = "Gui/SpellCard";

		GameObject card = GameObject.Instantiate(Resources.Load(path)) as GameObject;
		CogCardGUIController cardController = card.GetComponent<CogCardGUIController>();
		// A fresh instance from the card data's id with fixed state values. It is not tied to any
		// owned copy.
		CogCardInstance cardInstance = new CogCardInstance(data.id, -1, CogCardInstance.CardState.InDeck, 0, 1);
		cardController.CardInstance = cardInstance;
		cardController.Initialize(data, false);
		
		// don't show blocker for tooltip
		Transform blocker = card.transform.FindChild("Blocker");
		// DestroyImmediate removes the blocker within this call, before the scaling and selection
		// setup below.
		if(blocker != null)
			DestroyImmediate(blocker.gameObject);
		
		card.GetComponent<CogScaleTransformBehavior>().SetGuiPosition(Vector2.zero);
		// Each call adds a new card object under the HeroCard slot.
		card.GetComponent<CogScaleTransformBehavior>().SetParent(_playerFavoritesContent.FindChild("HeroCard"));
		
		CogScaleTransformBehavior scaleTransformBehavior = cardController.GetComponent<CogScaleTransformBehavior>();
		// Device scaling is turned off before Refresh, and the fixed 0.5 scale and zero local
		// position are applied after it.
		scaleTransformBehavior.scaleWithDevice = false;
		scaleTransformBehavior.Refresh();
		scaleTransformBehavior.SetLocalScale(0.5f);
		scaleTransformBehavior.SetLocalPositionX(0);
		scaleTransformBehavior.SetLocalPositionY(0);
		cardController.SetSelectionColorsForFaction();
		
		// SelectedCard is switched on for its highlight, while both arrow children are hidden.
		GameObject selected = cardController.transform.FindChild("CardContent").FindChild("SelectedCard").gameObject;
		selected.SetActive(true);
		selected.transform.FindChild("SelectedArrow").gameObject.SetActive(false);
		selected.transform.FindChild("SelectedArrowShadow").gameObject.SetActive(false);

		return cardController;
	}

	protected void OnPlayerInfoTabSelected(Dictionary<string, object> notificationData){
		SwitchTab(ProfilePages.PlayerInfo);
	}
	protected void OnRankingsTabSelected(Dictionary<string, object> notificationData){
		SwitchTab(ProfilePages.Rankings);
	}
	protected void OnTalentsTabSelected(Dictionary<string, object> notificationData){
		SwitchTab(ProfilePages.Talents);
	}
	protected void OnGuildsTabSelected(Dictionary<string, object> notificationData){
		SwitchTab(ProfilePages.Guilds);
	}
	protected void OnFriendsTabSelected(Dictionary<string, object> notificationData){
		SwitchTab(ProfilePages.Friends);
		// Requires a CogFriendsListController on this same GameObject. GetComponent returns null
		// otherwise, and the assignment throws.
		gameObject.GetComponent<CogFriendsListController>().Populate = true;
	}
	protected void OnAchievementsTabSelected(Dictionary<string, object> notificationData){
		SwitchTab(ProfilePages.Achievements);
	}
	protected void OnStatsOptionSelected(Dictionary<string, object> notificationData){
		SwitchOption(OptionPages.Stats);
	}
	protected void OnFavoritesOptionSelected(Dictionary<string, object> notificationData){
		SwitchOption(OptionPages.Favorites);
	}
	protected void OnRecentMatchesOptionSelected(Dictionary<string, object> notificationData){
		SwitchOption(OptionPages.RecentMatches);
	}
	/// <summary>
	/// Deactivates the six tab containers only. The loading label and the option panels are left as
	/// they are.
	/// </summary>
	private void Hide() {
		_playerInfoContent.gameObject.SetActive(false);
		_rankingsContent.gameObject.SetActive(false);
		_talentsContent.gameObject.SetActive(false);
		_guildsContent.gameObject.SetActive(false);
		_friendsContent.gameObject.SetActive(false);
		_achievementsContent.gameObject.SetActive(false);
	}
	private void RefreshTab() {
		SwitchTab(_currentInfoTab);
	}
	/// <summary>
	/// Always hides everything first. When an error is showing it returns before recording the tab,
	/// so the error label stays alone on screen.
	/// </summary>
	private void SwitchTab(ProfilePages newPage) {
		Hide();
		if(_errorShowing)
			return;
		_currentInfoTab = newPage;

		// The tab controller index equals the enum value, e.g. Talents highlights tab 2.
		CogTransform.GetComponent<CogTabController>().SelectTab((int) newPage);

		// Leaving for any tab except Rankings restores the own rank icons and clears the rank
		// flag, so the next response without a rank request goes to the own or friend panel.
		if(_currentInfoTab != ProfilePages.Rankings) {
			RefreshRankIcon(_ranking);
			RefreshDivisionIcon(1);
			_requestingRankProfile = false;
		}
		switch(_currentInfoTab) {
		case ProfilePages.PlayerInfo:
			_playerInfoContent.gameObject.SetActive(true);
			break;
		case ProfilePages.Rankings:
			_rankingsContent.gameObject.SetActive(true);
			break;
		case ProfilePages.Talents:
			_talentsContent.gameObject.SetActive(true);
			UpdateTalents();
			break;
		case ProfilePages.Guilds:
			_guildsContent.gameObject.SetActive(true);
			break;
		case ProfilePages.Friends:
			_friendsContent.gameObject.SetActive(true);
			break;
		case ProfilePages.Achievements:
			_achievementsContent.gameObject.SetActive(true);
			break;
		}
	}

    /// <summary>
    /// Fills the talents tab from the own profile's faction experience: one level label per
    /// faction, the summed experience, the player name and the local player's level. It does
    /// nothing until the own profile has loaded.
    /// </summary>
    void UpdateTalents() {
		if (_factionExperience != null) {
			int totalExp = 0;
			foreach (FactionExperience factionExp in _factionExperience) {
				// Any faction other than Briarwood or Embercult, including none, writes to the
				// Stonehold label.
				string factionName = "Stonehold";
				CogConstants.Faction faction = CogUtil.GetFactionFromServerID(factionExp.factionId);
				if (faction == CogConstants.Faction.Briarwood) {
					factionName = "Briarwood";
				} else if (faction == CogConstants.Faction.Embercult) {
					factionName = "Embercult";
				}
				// Null experience counts as zero, e.g. entries of 120, null and 30 total 150.
				if (factionExp.experience != null) {
					totalExp += (int) factionExp.experience;
				}

				CogTextMesh levelText = _talentsContent.FindChild("Levels/" + factionName + "Level/FactionLevel/LevelCount").GetComponent<CogTextMesh>();
				levelText.SetPreParsedText(factionExp.level.ToString());
			}
			CogTextMesh labelPlayerTalentName = _talentsContent.FindChild("Avatar/Scaler/LabelPlayerName").GetComponent<CogTextMesh>();
			labelPlayerTalentName.SetPreParsedText(_playerNameLabel.text);

			CogTextMesh experienceTalentLabel = _talentsContent.FindChild("Experience/LabelExperienceCount").GetComponent<CogTextMesh>();
			experienceTalentLabel.SetPreParsedText(totalExp.ToString());

			CogTextMesh totalLevelTalentLabel = _talentsContent.FindChild("LevelTotal/LabelLevelCount").GetComponent<CogTextMesh>();
			// Reads the level from the local player controller rather than from the profile
			// response, so Player must be non-null here.
			totalLevelTalentLabel.SetPreParsedText(CogPlayerController.Instance.Player.PlayerLevel.ToString());

			RefreshRankIcon(_ranking, "TalentsContent");
			RefreshDivisionIcon(1, "TalentsContent");
		}
    }

	private int GetTotalExp() {
		return GetTotalExp(_factionExperience);
	}

    /// <summary>
    /// Sums non-null experience values, and a null list gives 0. The nullable value is cast to int
    /// before adding.
    /// </summary>
    private int GetTotalExp(List<FactionExperience> factionExperience) {
		int totalExp = 0;
		if (factionExperience != null) {
			foreach (FactionExperience factionExp in factionExperience) {
				if (factionExp.experience != null) {
					totalExp += (int) factionExp.experience;
				}
			}
		}
		return totalExp;
    }

	/// <summary>
	/// Hides the three option panels, highlights the chosen one on the player-info tab controller,
	/// then shows its panel.
	/// </summary>
	private void SwitchOption(OptionPages newOption) {
		_playerStatsContent.gameObject.SetActive(false);
		_playerFavoritesContent.gameObject.SetActive(false);
		_playerResultsContent.gameObject.SetActive(false);
		
		_currentOptionsPage = newOption;
		
		_playerInfoContent.GetComponent<CogTabController>().SelectTab((int) _currentOptionsPage);
		
		switch(_currentOptionsPage) {
		case OptionPages.Stats:
			_playerStatsContent.gameObject.SetActive(true);
			break;

		case OptionPages.Favorites:
			_playerFavoritesContent.gameObject.SetActive(true);
			break;

		case OptionPages.RecentMatches:
			// Each selection of RecentMatches clears existing entries, shows the loading text and
			// sends a new request for up to 4 games that are not open.
			_resultsLabel.SetText("playerProfile.results.Loading", LocalizationSettings.LanguageFiles.Menus);
			_resultsLabel.gameObject.SetActive(true);
			_completedGamesDragArea.RemoveAllEntries();
			// Remove-then-add keeps a single registration across repeated selections.
			// OnRetrievedGamesList unregisters it once a reply arrives.
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGamesListRetrieved", OnRetrievedGamesList);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGamesListRetrieved", OnRetrievedGamesList);
			GameListRequest request = new GameListRequest();
			request.open = false;
			request.limit = 4;
			CogNetworkController.Instance.Send(request);

			_playerResultsContent.gameObject.SetActive(true);

			break;
		}
	}
	/// <summary>
	/// The page argument does not affect the result: only the selected flag chooses the sprite
	/// name.
	/// </summary>
	private string GetSpriteNameForProfilePage(ProfilePages page, bool selected) {
		if(selected) {
			return "ability_btn_bg";
		} 
		return "resource_bg_large copy";
	}
	/// <summary>
	/// Stats maps to the left sprite, RecentMatches to the right one, and Favorites to the middle
	/// one.
	/// </summary>
	private string GetSpriteNameForOptionsPage(OptionPages page) {
		string spriteName = "filter_btn_";
		if((int)page == 0)
			spriteName += "left";
		else if(page == OptionPages.RecentMatches)
			spriteName += "right";
		else
			spriteName += "middle";
		return spriteName;
	}

	/// <summary>
	/// One-shot handler for the games list. A failure shows the error text, and a missing, null or
	/// empty list shows the "none" text. Otherwise the label is hidden and one completed listing
	/// per game is added to the drag area.
	/// </summary>
	private void OnRetrievedGamesList(Dictionary<string, object> notificationData) {
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogGamesListRetrieved", OnRetrievedGamesList);
		bool success = (bool)notificationData["success"];
		if(!success) {
			_resultsLabel.SetText("playerProfile.results.Error", LocalizationSettings.LanguageFiles.Menus);
			_resultsLabel.gameObject.SetActive(true);
			return;
		}
		// The list must be a List<Game>. Any other type makes the cast throw InvalidCastException.
		if(!notificationData.ContainsKey("games") || notificationData["games"] == null || ((List<Game>)notificationData["games"]).Count < 1) {
			_resultsLabel.SetText("playerProfile.results.None", LocalizationSettings.LanguageFiles.Menus);
			_resultsLabel.gameObject.SetActive(true);
			return;
		}
		_resultsLabel.gameObject.SetActive(false);
		foreach(Game game in ((List<Game>)notificationData["games"])) {
			_completedGamesDragArea.AddEntry(CreateGameListing(game, true));
		}
	}

	/// <summary>
	/// Instantiates a listing prefab and fills it from the game, passing the game's ranked flag and
	/// the completed flag. The cast assumes the listing controller is a CogDraggableObject.
	/// </summary>
	public CogDraggableObject CreateGameListing(Game game, bool completed) {
		GameObject gameListing = GameObject.Instantiate(Resources.Load("Menus/CurrentGames/GameListing")) as GameObject;
		CogCurrentGameListingController gameListingController = gameListing.GetComponent<CogCurrentGameListingController>();
		gameListingController.PopulateGameListing(game, game.ranked, completed);
		return (CogDraggableObject)gameListingController;
	}
	/// <summary>
	/// Writes a profile response into the screen. It picks the own, friend or rankings stats panel,
	/// then routes name, experience, level, currency, stats and icons by whether the profile is the
	/// player's own and whether a rank view was requested. Responses arriving while logged out, or
	/// carrying an id other than _loadingId, change no labels.
	/// </summary>
	private void RefreshPlayerInfo(Dictionary<string, object> notificationData)
    {
		// These containers are hidden here, and RefreshTab re-shows the current one afterwards.
		_talentsContent.gameObject.SetActive(false);
		_guildsContent.gameObject.SetActive(false);
		_achievementsContent.gameObject.SetActive(false);
		_playerFavoritesContent.gameObject.SetActive(false);
		_playerResultsContent.gameObject.SetActive(false);

        if (CogSession.IsLoggedIn() && CogPlayerController.Instance.Player != null)
        {
			long loadedId = (long)notificationData["userId"];
			if(_loadingId == loadedId) {
				Transform statsContent = _playerStatsContent;
				bool friendProfile = false;
				// Any id other than the player's own counts as a friend profile. For example, own
				// id 10 with _loadingId 42 uses the rankings panel after a rank request, or the
				// friend panel otherwise.
				if(CogPlayerController.Instance.Player.UserId != _loadingId) {
					friendProfile = true;
					if(_requestingRankProfile) {
						statsContent = _rankingStatsContent;
					} else {
						statsContent = _friendStatsContent;
					}
				} else {
					_friendsContent.gameObject.SetActive(false);
				}
				// All three stats panels are searched with the same child names, so each must
				// contain every one of these labels.
				CogTextMesh rankedGamesPlayed = statsContent.FindChild("LabelRankedGamesPlayedCount").GetComponent<CogTextMesh>();
				CogTextMesh rankedWins = statsContent.FindChild("LabelRankedWinsCount").GetComponent<CogTextMesh>();
				CogTextMesh topRanking = statsContent.FindChild("LabelTopRankCount").GetComponent<CogTextMesh>();
				CogTextMesh forfeitCount = statsContent.FindChild("LabelForfeitsCount").GetComponent<CogTextMesh>();
				CogTextMesh winningRatio = statsContent.FindChild("LabelWinningCount").GetComponent<CogTextMesh>();
				CogTextMesh rankTier = statsContent.FindChild("LabelRankTierCount").GetComponent<CogTextMesh>();
				CogTextMesh currentRank = statsContent.FindChild("LabelRankCount").GetComponent<CogTextMesh>();
				CogTextMesh numFriends = statsContent.FindChild("LabelFriendsCount").GetComponent<CogTextMesh>();
				CogTextMesh friendlyGamesPlayed = statsContent.FindChild("LabelFriendsGamesPlayedCount").GetComponent<CogTextMesh>();
				CogTextMesh friendlyWins = statsContent.FindChild("LabelFriendWinsCount").GetComponent<CogTextMesh>();
				long? faction = null;
				if(notificationData.ContainsKey("favoriteFactionId")) {
					// Unboxing to long? turns a null value into null, while a boxed long keeps its
					// value.
					faction = (long?)notificationData["favoriteFactionId"];
				}
				long? heroId = null;
				if(notificationData.ContainsKey("favoriteHeroId")) {
					heroId = (long?)notificationData["favoriteHeroId"];
				}
				int exp = 0;
				// The level and ranking keys are required and must hold boxed ints.
				int level = (int)notificationData["level"];
				int ranking = (int)notificationData["ranking"];
				if (notificationData.ContainsKey("factionExperience") && notificationData["factionExperience"] != null) {
					List<FactionExperience> factionExperience = (List<FactionExperience>) notificationData["factionExperience"];
					exp = GetTotalExp(factionExperience);
				}
					CogTextMesh rankingRankingsProfileName = _rankingsContent.FindChild("SelectedRank").FindChild("Avatar/LabelPlayerName").GetComponent<CogTextMesh>();
				
				string rankSpriteName = string.Empty;
				tk2dSprite rankingBannerIcon = null;

				// Only the own profile updates cached experience and ranking, the favorite hero
				// card, the faction banner, and the name labels from the session username.
				if(!friendProfile) {
					// Indexed directly, so an own-profile response must carry the
					// factionExperience key, even with a null value.
					_factionExperience = (List<FactionExperience>) notificationData["factionExperience"];
					_ranking = ranking;
					AddHeroCardToFavorites(heroId);
					CogConstants.Faction userFaction = CogUtil.GetFactionFromServerID(faction);
					// No faction or Stonehold gives the Stonehold banner, Briarwood its own
					// banner, and any other faction the Embercult banner.
					if (userFaction == CogConstants.Faction.None || userFaction == CogConstants.Faction.Stonehold) {
						rankSpriteName = "stonehold_banner";
					} else if (userFaction == CogConstants.Faction.Briarwood) {
						rankSpriteName = "briarwood_banner";
					} else {
						rankSpriteName = "embercult_banner";
					}
					rankingBannerIcon = _playerFavoritesContent.FindChild("FactionFlag").GetComponent<tk2dSprite>();
					rankingBannerIcon.spriteId = rankingBannerIcon.GetSpriteIdByName(rankSpriteName);
					rankingRankingsProfileName.SetPreParsedText(CogSession.GetUsername().ToUpper());
					_playerNameLabel.SetPreParsedText(CogSession.GetUsername().ToUpper());
				} else {
					// A friend profile writes its name only in the rankings view, using the name
					// captured by OnRankProfileRequested.
					if(_requestingRankProfile) {
						rankingRankingsProfileName.SetPreParsedText(_rankProfileName);
					}
				}
				
				if(_requestingRankProfile) {
					CogTextMesh rankingRankingsExperience = _rankingsContent.FindChild("SelectedRank").FindChild("SelectedRankContent").FindChild("LabelExperienceCount").GetComponent<CogTextMesh>();
					rankingRankingsExperience.SetPreParsedText(exp.ToString());
				} else {
					if(!friendProfile) {
						_experienceLabel.SetPreParsedText(exp.ToString());
					} else {
						_friendExperienceLabel.SetPreParsedText(exp.ToString());
					}
				}					
				
				if(_requestingRankProfile) {
					CogTextMesh rankingRankingsLevel = _rankingsContent.FindChild("SelectedRank").FindChild("SelectedRankContent").FindChild("LabelLevelCount").GetComponent<CogTextMesh>();
					rankingRankingsLevel.SetPreParsedText(level.ToString());
				} else {
					if(!friendProfile) {
						_levelLabel.SetPreParsedText(level.ToString());
					} else {
						_friendLevelLabel.SetPreParsedText(level.ToString());
					}
				}					

				// Coins and crystals come from the local player controller, so they are shown only
				// for the own profile.
				if(!friendProfile) {
					_goldLabel.SetPreParsedText(CogPlayerController.Instance.GetTotalCoins().ToString());
					_gemLabel.SetPreParsedText(CogPlayerController.Instance.GetTotalCrystals().ToString());
				}

				int numTopRanking = (int)notificationData["topRanked"];
				int numberOfFriends = (int)notificationData["friendCount"];
				int numRankedGamesPlayed = (int)notificationData["rankedGamesPlayed"];
				int numFriendlyGamesPlayed = (int)notificationData["friendlyGamesPlayed"];
				int numRankedWins = (int)notificationData["rankedGamesWon"];
				int numFriendlyWins = (int)notificationData["friendlyGamesWon"];
				int numRankedForfeits = (int)notificationData["rankedGamesForfeited"];
				int numFriendlyForfeits = (int)notificationData["friendlyGamesForfeited"];
				// Only ranked forfeits are shown in the forfeit count.
				int numForfeits = numRankedForfeits;
				float winningPercentage = 0f;
				// Zero ranked games leaves 0, avoiding a division by zero. For example, 7 wins in
				// 20 games gives 0.35, which the "P" format shows as about 35.00 % depending on
				// the current culture.
				if(numRankedGamesPlayed > 0) {
					winningPercentage = (float)numRankedWins/(float)numRankedGamesPlayed;
				}
				rankedGamesPlayed.SetPreParsedText(numRankedGamesPlayed.ToString());
				rankedWins.SetPreParsedText(numRankedWins.ToString());
				topRanking.SetPreParsedText(numTopRanking.ToString());
				forfeitCount.SetPreParsedText(numForfeits.ToString());
				winningRatio.SetPreParsedText(winningPercentage.ToString("P"));
				rankTier.SetPreParsedText("coming soon");
				currentRank.SetPreParsedText(ranking.ToString());
				
				// The rankings avatar icons are updated for every accepted profile: division 1,
				// and the rank icon for this profile's ranking.
				rankSpriteName = CogUtil.GetDivisionIconFromId(1);
				rankingBannerIcon = _rankingsContent.FindChild("SelectedRank").FindChild("Avatar/AvatarContent/RankIcons/DivisionIcon").GetComponent<tk2dSprite>();
				rankingBannerIcon.spriteId = rankingBannerIcon.GetSpriteIdByName(rankSpriteName);
				rankSpriteName = CogUtil.GetRankIconFromRank(ranking);
				rankingBannerIcon = _rankingsContent.FindChild("SelectedRank").FindChild("Avatar/AvatarContent/RankIcons/RankIcon").GetComponent<tk2dSprite>();
				rankingBannerIcon.spriteId = rankingBannerIcon.GetSpriteIdByName(rankSpriteName);

				// The player-content icons reflect only the own profile.
				if(!friendProfile) {
					RefreshRankIcon(ranking);
					RefreshDivisionIcon(1);
				}
				numFriends.SetPreParsedText(numberOfFriends.ToString());
				friendlyGamesPlayed.SetPreParsedText(numFriendlyGamesPlayed.ToString());
				friendlyWins.SetPreParsedText(numFriendlyWins.ToString());
			} else {
				Debug.LogError("[MG] loaded id is not what we were waiting for: " + loadedId + " vs waiting: " + _loadingId);
			}
        }
    }

	/// <summary>
	/// Removes the twelve listeners that Start registered.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);

		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "PlayerInfo", OnPlayerInfoTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Rankings", OnRankingsTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Talents", OnTalentsTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Guilds", OnGuildsTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Friends", OnFriendsTabSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Achievements", OnAchievementsTabSelected);
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Stats", OnStatsOptionSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "Favorites", OnFavoritesOptionSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "RecentMatches", OnRecentMatchesOptionSelected);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogViewFriendRequest", OnProfileRequested);
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogViewRankingRequest", OnRankProfileRequested);
	}
}
