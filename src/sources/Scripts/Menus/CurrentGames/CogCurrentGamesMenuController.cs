/*
 * Runs the games menu: four tab pages (current games, completed games, single-player campaigns,
 * tutorials) whose listings live in drag areas and are filled from network replies that arrive as
 * notifications. Awake caches child objects and wires buttons, Start subscribes to notifications
 * and picks the first page, and SelectPage hides every page before calling Refresh, which sends
 * game-list and matchmaker-check requests. Their replies land in OnRetrievedGamesList and
 * OnMatchmakerChecked, which share a pending-reply counter that CheckGameCount waits on before
 * updating the empty-list labels. While a timed queue or timed friend challenge is waiting, a
 * waiting panel replaces the current list and page changes, back navigation and new requests are
 * refused. Campaign listings are built through a chain: open game list (bot games), campaign
 * content, then goal progress.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Menu behaviour for the games screen; it owns the listing objects it adds to its drag areas and
/// the single loading modal tracked in _loadingModal.
/// </summary>
public class CogCurrentGamesMenuController : CogMonoBehaviour
{
	/// <summary>
	/// The numeric order matters: Start converts an integer page into this enum, and SelectPage
	/// turns a page into a tab index with (int)page % (int)None, so None (5) selects tab 0 like
	/// Current, and Tutorial (3) selects tab 3.
	/// </summary>
	public enum GamesSubPages
	{
		Current	,
		Completed,
		Tournament, 	//! Not implemented
		Tutorial ,
		SinglePlayer,
		None
	};
	/// <summary>
	/// Starts at None so the first SelectPage call for a real page passes the same-page check.
	/// </summary>
	private GamesSubPages _showingPage = GamesSubPages.None;

	/// <summary>
	/// Number of network replies still expected. Refresh and PopulateCampaigns set it,
	/// OnRetrievedGamesList and OnMatchmakerChecked decrement it on both success and failure, and
	/// CheckGameCount does nothing until it is zero or below.
	/// </summary>
	private int _outstandingRequests;
	/// <summary>
	/// Set once the tutorial listings are built, so PopulateTutorials runs its request only once
	/// per menu instance.
	/// </summary>
	private bool _hasTutorials;
	private bool _hasShownCallToAction;
	/// <summary>
	/// When true, PopulateCampaigns returns at once without rebuilding the campaign list.
	/// </summary>
	private bool _hasCampaigns;
	private CogButton _createLocalTestGameButton;
	public CogButton RankedButton;
	private CogButton _skirmishButton;
	public CogButton FriendlyButton;
	public CogDragArea currentGamesDragArea;
	public CogDragArea completedGamesDragArea;
	public CogDragArea tutorialGamesDragArea;
	public CogDragArea campaignsDragArea;
	private CogButton _retryCurrent;
	private CogButton _retryCompleted;
	private CogTextMesh _noCurrentGamesLabel;
	private CogTextMesh _noCompletedGamesLabel;
	public CogScaleTransformBehavior WaitingContent;
	public CogTextMesh WaitingLabel;
	public CogButton LeaveQueueButton;
	public CogTextMesh LeaveQueueButtonLabel;
	private GameObject _friendsList;
	private GameObject _pendingFriends;
	private CogTextMesh _pendingFriendsLabel;
	private Transform _currentGamesContent;
	private Transform _completedGamesContent;
	private Transform _campaignsGamesContent;
	private Transform _tutorialsGamesContent;
	private GameObject _loadingModal;
	private long _pendingFriendRequests;
	private CogButton _campaignsButton;
	/// <summary>
	/// Campaign goal progress keyed by goal name, fetched the first time a campaign is opened and
	/// reused for every later campaign; null means it has not been fetched successfully yet.
	/// </summary>
	private Dictionary<string, CogNetwork.AccountService.GoalChecklistItem> _levelGoals;
	/// <summary>
	/// Campaign being opened; OnLoadCampaign sets it and PopulateLevelsForCampaign reads it and
	/// sets it back to null when done, so the two must run in that order.
	/// </summary>
	private CogCampaignData _campaign;
	private CogButton _backButton;
	/// <summary>
	/// Set by any successful game-list reply; lets PopulateCampaigns go straight to the campaign
	/// chain without refetching the open list.
	/// </summary>
	private bool _hasBotGames;
	/// <summary>
	/// True while PopulateCampaigns waits on the open game list; it makes OnRetrievedGamesList
	/// continue into OnBotGamesRetrieved, and a failed reply clears it and closes the modal
	/// instead.
	/// </summary>
	private bool _waitingForBotGames;
	/// <summary>
	/// True while the waiting panel is shown. SelectPage, the back button, the skirmish button,
	/// MatchmakingRequested and RequestChallenge all return early while it is set.
	/// </summary>
	private bool _inTimedMatchmaking;
	/// <summary>
	/// Chooses what leaving the waiting panel does: true leaves the matchmaking queue, false
	/// rescinds the timed friend challenge; challenge notifications only affect the panel when it
	/// is false.
	/// </summary>
	private bool _rankedMatchmaking;
	/// <summary>
	/// Queue id of the timed friend challenge sent from this menu, compared with accepted, rejected
	/// and rescinded notifications; HideMatchmakingQueue resets it to 0.
	/// </summary>
	private long _timedGameId;
	/// <summary>
	/// Last known number of matchmaking entries per game type id. OnMatchmakerEntered adds one per
	/// successful entry, and OnMatchmakerChecked overwrites each with the server count after adding
	/// or removing queued listings to make up the difference.
	/// </summary>
	private Dictionary<long, int> _matchmakerCounts = new Dictionary<long, int>();
	/// <summary>
	/// Open bot games of type 3 with status 1 and a goal content id, keyed by that content id; the
	/// first game seen for a key is kept. PopulateLevelsForCampaign looks up the active level here
	/// to pass a game in progress to its listing.
	/// </summary>
	private Dictionary<long, CogNetwork.GameService.Game> _activeBotGames = new Dictionary<long, CogNetwork.GameService.Game>();
	/// <summary>
	/// Group under which current and completed listings are added, counted and sorted; empty-label
	/// checks count only this group.
	/// </summary>
	private static string _dragAreaGroupName = "GamesListing";

	/// <summary>
	/// Runs before Start, so every cached reference and button handler is in place before the first
	/// page is selected.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// Children are found by name, so these strings must match the prefab hierarchy.
		_currentGamesContent = CogTransform.FindChild( "CurrentGamesContent" );
		_completedGamesContent = CogTransform.FindChild( "CompletedGamesContent" );
		_campaignsGamesContent = CogTransform.FindChild( "CampaignsContent" );
		_tutorialsGamesContent = CogTransform.FindChild( "TutorialsContent" );
		
		// The test-game button is wired here but its object is deactivated a few lines below, so
		// it cannot be pressed from this menu as built.
		_createLocalTestGameButton = CogTransform.FindChild( "CreateLocalTestGameButton" ).GetComponent<CogButton>();
		_createLocalTestGameButton.ButtonPressedEvent += OnCreateLocalTestGamePressed;	
		
		_backButton = CogTransform.FindChild( "BackButton/BackBtn" ).GetComponent<CogButton>();
		_backButton.ButtonPressedEvent += OnBackButton;
		
		// Ranked and skirmish buttons share OnMatchmakingPressed, which tells them apart by
		// comparing the source with _skirmishButton.
		RankedButton.ButtonPressedEvent += OnMatchmakingPressed;	
		FriendlyButton.ButtonPressedEvent += OnChallengePressed;	
		// Reaches the inner SkirmishButton object; the outer object with the same name is the one
		// deactivated below, which hides the button it contains.
		_skirmishButton = ( ( CogTransform.FindChild( "CurrentGamesContent" ) ).FindChild( "BottomHalf").FindChild( "SkirmishButton").FindChild("SkirmishButton") ).GetComponent<CogButton>();
		_skirmishButton.ButtonPressedEvent += OnMatchmakingPressed;	

		( CogTransform.FindChild( "CreateLocalTestGameButton" ) ).gameObject.SetActive(false);
		( ( CogTransform.FindChild( "CurrentGamesContent" ) ).FindChild( "BottomHalf").FindChild( "SkirmishButton") ).gameObject.SetActive(false);

		// Tab buttons; each maps to one SelectPage value through the handlers wired further down.
		CogButton currentBtn = ( CogTransform.FindChild( "Tabs" ).FindChild( "CurrentTab" ) ).GetComponent<CogButton>();
		CogButton completedBtn = ( CogTransform.FindChild( "Tabs" ).FindChild( "CompletedTab" ) ).GetComponent<CogButton>();
		CogButton campaignsBtn = ( CogTransform.FindChild( "Tabs" ).FindChild( "CampaignsTab" ) ).GetComponent<CogButton>();
		CogButton tutorialBtn = ( CogTransform.FindChild( "Tabs" ).FindChild( "TutorialsTab" ) ).GetComponent<CogButton>();
		_noCurrentGamesLabel = ( ( _currentGamesContent.FindChild( "TopHalf" ) ).FindChild( "NoCurrentGamesLabel" ) ).GetComponent<CogTextMesh>();
		_retryCurrent = ( ( ( _currentGamesContent.FindChild( "TopHalf" ) ).FindChild("RetryButton") ).FindChild( "RetryBtn" ) ).GetComponent<CogButton>();
		_noCompletedGamesLabel = ( ( _completedGamesContent.FindChild( "TopHalf" ) ).FindChild( "NoCompletedGamesLabel" ) ).GetComponent<CogTextMesh>();
		_retryCompleted = ( ( ( _completedGamesContent.FindChild( "TopHalf" ) ).FindChild("RetryButton") ).FindChild( "RetryBtn" ) ).GetComponent<CogButton>();
		// Both empty-list labels start with the loading text; CheckGameCount replaces it with the
		// no-games text once replies are counted, or ShowError with an error message.
		_noCurrentGamesLabel.SetText( "common.Loading", LocalizationSettings.LanguageFiles.Menus);
		_noCompletedGamesLabel.SetText( "common.Loading", LocalizationSettings.LanguageFiles.Menus);
		_noCurrentGamesLabel.gameObject.SetActive( true );		
		_noCompletedGamesLabel.gameObject.SetActive( true );	
		// The waiting panel stays hidden until ShowMatchmakingQueue.
		WaitingContent.gameObject.SetActive( false );	
		// The pending-friends badge stays hidden until UpdatePendingFriendsCount sees a count
		// above zero.
		_pendingFriends = ( ( _currentGamesContent.FindChild("BottomHalf") ).FindChild( "PendingFriends" ) ).gameObject;
		_pendingFriendsLabel = ( _pendingFriends.transform.FindChild( "PendingFriendsLabel" ) ).GetComponent<CogTextMesh>();
		_pendingFriends.gameObject.SetActive( false );
		// Button that returns from a campaign's levels to the campaign list; hidden at start and
		// hidden again by OnCampaignsButton.
		_campaignsButton = ( ( _campaignsGamesContent.FindChild( "TopHalf" ) ).FindChild( "CampaignsButton" ).FindChild( "CampaignsBtn" ) ).GetComponent<CogButton>();
		_campaignsButton.gameObject.SetActive( false );
		_campaignsButton.ButtonPressedEvent += OnCampaignsButton;
		
		currentBtn.ButtonPressedEvent += OnCurrentTab;
		completedBtn.ButtonPressedEvent += OnCompletedTab;
		campaignsBtn.ButtonPressedEvent += OnCampaignsTab;
		tutorialBtn.ButtonPressedEvent += OnTutorialsTab;
		
		_retryCompleted.ButtonPressedEvent += OnRetryCompleted;
		_retryCurrent.ButtonPressedEvent += OnRetryCurrent;

		LeaveQueueButton.ButtonPressedEvent += OnLeaveQueue;
		// The label is looked up so ShowMatchmakingQueue can switch its text between leaving the
		// ranked queue and cancelling a challenge.
		LeaveQueueButtonLabel = LeaveQueueButton.CogTransform.FindChild ("Label").GetComponent<CogTextMesh> ();
	}

	/// <summary>
	/// Subscribes to notifications and selects the first page; runs after Awake, so the cached
	/// objects used by SelectPage already exist.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		// Each listener registers this object as responder; OnDestroy removes the subscriptions it
		// lists. The checklist, goals and content notifications are subscribed and removed later
		// by the handlers that need them.
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogGamesListRetrieved", OnRetrievedGamesList );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogRefreshCurrentGames", OnRefreshCurrentGames );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNotificationTurnsEnded", OnTurnEnded );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNotificationMatchesFound", OnMatchesFound );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNotificationChallengesReceived", OnChallengeReceived );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNotificationChallengesAccepted", OnChallengeAccepted );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNotificationChallengesRejected", OnChallengeRejected );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogGameEnded", OnGameEnded );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogFriendChallenged", OnFriendChallenged );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogChallengeRescinded", OnChallengeRescinded );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogMatchmakerChecked", OnMatchmakerChecked );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogEnteredMatchmakingQueue", OnMatchmakerEntered );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNetworkNotifyFriendAction", OnFriendAction );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogPendingFriendsCountRetrieved", OnPendingFriendsCountRetrieved );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "RealTime", OnRealTimeClicked );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "SinglePlayer", OnSinglePlayerClicked );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "ChallengeFriend", OnChallengeRequested );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "RankedGame", OnMatchmakingRequested );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogLoadCampaignListings", OnLoadCampaign );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogSkirmishMatchFound", OnSkirmishMatchFound );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogLeftMatchmaker", OnLeftMatchmaker );
		
		// Enum.GetNames gives 6 names, so only 1 to 5 are accepted; 0, negatives and larger values
		// fall back to Current. For example 3 opens Tutorial and 4 opens SinglePlayer, while 7
		// opens Current.
		int pageToShow = CogWindowController.Instance.GetSubPageToLoad();
		if( pageToShow > 0 && pageToShow < Enum.GetNames( typeof( GamesSubPages ) ).Length )
		{
			GamesSubPages subpage = (GamesSubPages)pageToShow;
			this.SelectPage( subpage );
		}
		else 
		{
			this.SelectPage( GamesSubPages.Current );
		}
		
		// Show the chat tab
		if( CogLobbyChatGUIController.Instance != null )
			CogLobbyChatGUIController.Instance.ShowTab();
	}

	/// <summary>
	/// Sums queue entries over all game types; with counts {1: 2, 101: 1} it returns 3.
	/// OnRetrievedGamesList uses it to keep the current list when the server returns no games but
	/// queue entries exist.
	/// </summary>
	public int TimesQueued(){
		int totalQueued = 0;
		foreach( var element in _matchmakerCounts )
		{
			totalQueued+= element.Value;
		}
		return totalQueued;
	}

	/// <summary>
	/// Starts the requests for the chosen pages; results arrive later through notifications. The
	/// loading text is set only on an empty list, so listings already shown stay visible during a
	/// refresh.
	/// </summary>
	public void Refresh( bool current, bool completed, bool single, bool tut, bool friendRequests = false )
	{
		// Retry buttons are hidden first; ShowError shows them again only if a reply fails.
		_retryCurrent.gameObject.SetActive( false );
		_retryCompleted.gameObject.SetActive( false );
		if( completedGamesDragArea.GetCount( _dragAreaGroupName ) == 0 )
			_noCompletedGamesLabel.SetText( "common.Loading", LocalizationSettings.LanguageFiles.Menus);
		if( currentGamesDragArea.GetCount( _dragAreaGroupName ) == 0 )
			_noCurrentGamesLabel.SetText( "common.Loading", LocalizationSettings.LanguageFiles.Menus);
		if( current )
		{
			// Two replies are expected for the current page: the open game list and the matchmaker
			// check.
			_outstandingRequests = 2;
			CogNetwork.CogNetworkController.Instance.Send( CreateGameListRequest( CogNetwork.EGameListFilter.OPEN, -1 ) );
			CogNetwork.CogNetworkController.Instance.Send( new CogNetwork.MatchmakingService.CheckMatchmakerRequest() );
		}
		
		if( completed )
		{
			_outstandingRequests = 1;
			// Completed games are requested with a limit of 10, so at most that many are asked
			// for.
			CogNetwork.CogNetworkController.Instance.Send( CreateGameListRequest( CogNetwork.EGameListFilter.CLOSED, 10 ) );
		}
		
		if( friendRequests )
		{
			CogNetwork.CogNetworkController.Instance.Send( new CogNetwork.AccountService.GetPendingFriendsCountRequest() );
		}

		if( single )
		{
			// Campaign and tutorial population return early once done, so repeated refreshes of
			// those pages do not rebuild their listings.
			PopulateCampaigns();
		}


		if( tut )
		{
			PopulateTutorials();
		}
	}

	/// <summary>
	/// Refreshes current, completed and campaign pages together; tutorials and the friend count are
	/// not requested.
	/// </summary>
	void OnRefreshPressed( CogButton source )
	{
		Refresh( true, true, true, false, false );
	}

	/// <summary>
	/// Sets the game type to Test before opening deck selection in local mode, marking it as opened
	/// from this menu.
	/// </summary>
	void OnCreateLocalTestGamePressed( CogButton source )
	{
		CogGameManager.Instance.CurrentGameType = CogConstants.GameType.Test;
		GameObject heroSelect = CogWindowController.Instance.OpenWindow( "Menus/DeckSelection/DeckSelection", false, false );
		CogHeroSelectionController heroSelector = heroSelect.GetComponent<CogHeroSelectionController>();
		heroSelector.FromCurrentGamesMenu = true;
		heroSelector.SetDeckSelectionType( CogHeroSelectionController.DeckSelectionType.Local );
	}

	/// <summary>
	/// Switches to a page and starts its refresh. Selecting the page already shown, Tournament, or
	/// any page while the waiting panel is up does nothing.
	/// </summary>
	public void SelectPage( GamesSubPages page )
	{
		if( page == _showingPage ||
		    page == GamesSubPages.Tournament )
		{
			return;
		}

		if( _inTimedMatchmaking ) {
			return;
		}

		// Every page root is hidden before the chosen one is shown, so exactly one is active after
		// the switch.
		HideAll();
		CogTransform.GetComponent<CogTabController>().SelectTab( (int)page % (int)GamesSubPages.None );
		
		switch( page )
		{
			// None falls through to Current, so it shows the current games page and the current
			// tab.
			case GamesSubPages.None:
			case GamesSubPages.Current:
			 	_currentGamesContent.gameObject.SetActive( true );
				// The current page also asks for the pending-friend count; the other pages pass
				// false.
				Refresh( true, false, false, false, true );
				CogLobbyChatGUIController.Instance.Open();
			break;
			case GamesSubPages.Completed:
				Refresh( false, true, false, false );
				_completedGamesContent.gameObject.SetActive( true );
				CogLobbyChatGUIController.Instance.Open();
			break;
			case GamesSubPages.Tournament:
			break;
			case GamesSubPages.SinglePlayer:
				Refresh( false, false, true, false );
				_campaignsGamesContent.gameObject.SetActive( true );
				// The lobby chat is open on the multiplayer pages and closed on the campaign and
				// tutorial pages.
				CogLobbyChatGUIController.Instance.Close();
			break;
			case GamesSubPages.Tutorial:
				Refresh( false, false, false, true );
				_tutorialsGamesContent.gameObject.SetActive( true );
				CogLobbyChatGUIController.Instance.Close();
			break;
		}
		
		// Stored after the switch; a None request is stored as None, so a following
		// SelectPage(Current) still passes the same-page check.
		_showingPage = page;
	}
	
	private void HideAll()
	{
		_completedGamesContent.gameObject.SetActive( false  );
		_currentGamesContent.gameObject.SetActive( false );
		_campaignsGamesContent.gameObject.SetActive( false );
		_tutorialsGamesContent.gameObject.SetActive( false );
	}
	
	private void OnCurrentTab( CogButton source )
	{
		SelectPage( GamesSubPages.Current );
	}
	
	private void OnCompletedTab( CogButton source )
	{
		SelectPage( GamesSubPages.Completed );
	}
	
	private void OnCampaignsTab( CogButton source )
	{
		SelectPage( GamesSubPages.SinglePlayer );
	}
	
	private void OnTutorialsTab( CogButton source )
	{
		SelectPage( GamesSubPages.Tutorial );
	}
	
	/// <summary>
	/// Builds a list request: open is true only for OPEN, and a limit is set only when positive, so
	/// -1 or 0 leaves the request's default. For example (CLOSED, 10) gives open false with limit
	/// 10.
	/// </summary>
	public static CogNetwork.GameService.GameListRequest CreateGameListRequest( CogNetwork.EGameListFilter filter, int limit = -1 )
	{
		CogNetwork.GameService.GameListRequest request = new CogNetwork.GameService.GameListRequest();
		request.open = ( filter == CogNetwork.EGameListFilter.OPEN );
		if( limit > 0 )
			request.limit = limit;
		
		return request;
	}
	
	private void OnSinglePlayerClicked( Dictionary<string,object> notificationData )
	{
		SelectPage( GamesSubPages.SinglePlayer );
	}
	
	/// <summary>
	/// Opens deck selection in timed matchmaking mode; unlike the other deck-selection paths it
	/// does not set FromCurrentGamesMenu or the game type.
	/// </summary>
	private void OnRealTimeClicked( Dictionary<string,object> notificationData )
	{
		GameObject heroSelect = CogWindowController.Instance.OpenWindow( "Menus/DeckSelection/DeckSelection", false, false );
		CogHeroSelectionController heroSelector = heroSelect.GetComponent<CogHeroSelectionController>();
		heroSelector.SetDeckSelectionType( CogHeroSelectionController.DeckSelectionType.MatchmakingTimed );
	}

	/// <summary>
	/// Reads the server reason from "error", else from "status", else keeps "UnknownError"; a
	/// present non-string value makes the cast throw.
	/// </summary>
	private void ShowError( Dictionary<string,object> notificationData, string message )
	{
		string error = "UnknownError";
		if( notificationData.ContainsKey( "error" ) && notificationData[ "error" ] != null )
		{
			error = (string)notificationData[ "error" ];
		}
		else if( notificationData.ContainsKey( "status" ) && notificationData[ "status" ] != null )
		{
			error = (string)notificationData[ "status" ];
		}

		// The label text combines both parts: message "X" with error "timeout" gives "X Error:
		// timeout".
		string errorMsg = message + " Error: " + error;
		CogWindowController.Instance.DisplayOKDialog( "Error", message, null, false, false );
		ShowError( errorMsg );

	}

	/// <summary>
	/// Shows an error only on the current or completed page, and only when that page's list is
	/// empty; existing listings are left as they are and other pages get nothing.
	/// </summary>
	private void ShowError( string message )
	{
		_retryCurrent.gameObject.SetActive( false );
		_retryCompleted.gameObject.SetActive( false );
		
		if( _showingPage == GamesSubPages.Current )
		{
			if( currentGamesDragArea.GetCount( _dragAreaGroupName ) == 0 )
			{
				_retryCurrent.gameObject.SetActive( true );
				_noCurrentGamesLabel.gameObject.SetActive( true );
				_noCurrentGamesLabel.SetPreParsedText( message );
			}
		}
		else if( _showingPage == GamesSubPages.Completed )
		{
			if( completedGamesDragArea.GetCount( _dragAreaGroupName ) == 0 )
			{
				_retryCompleted.gameObject.SetActive( true );
				_noCompletedGamesLabel.gameObject.SetActive( true );
				_noCompletedGamesLabel.SetPreParsedText( message );
			}
		}
	}
	
	/// <summary>
	/// Handles replies to both the open and closed list requests; the "open" flag in the reply says
	/// which one it answers.
	/// </summary>
	private void OnRetrievedGamesList( Dictionary<string,object> notificationData )
	{
		// Decremented before anything else so a failed reply still lets the counter reach zero.
		_outstandingRequests --;
		bool success = (bool)notificationData[ "success" ];
		
		if( !success )
		{
			// A failed list while campaigns wait for bot games ends that wait and closes its
			// modal, so the campaign chain stops here.
			if( _waitingForBotGames )
			{
				_waitingForBotGames = false;
				DestroyLoadingModal();
			}
			ShowError( notificationData, "An error occurred trying to retrieve your games"  );
			return;
		}
		
		// A null games list is replaced by an empty one so the casts and loops below can run.
		if( notificationData[ "games" ] == null )
		{
			notificationData[ "games" ] = new List<CogNetwork.GameService.Game>();
		}
		bool games = false;
		bool challenges = false;
		if( notificationData[ "games" ] != null && ((List<CogNetwork.GameService.Game>)notificationData["games"]).Count > 0)
		{
			games = true;
		}
		if( notificationData[ "challenges" ] != null && ((List<CogNetwork.GameService.Challenge>)notificationData[ "challenges" ]).Count > 0)
		{
			challenges = true;
		}
		
		bool openRequest = (bool)notificationData[ "open" ];
		
		// Records bot games for campaign resume before the listings are processed; a content id
		// already present keeps its first game.
		foreach( CogNetwork.GameService.Game g in ( (List<CogNetwork.GameService.Game> )notificationData[ "games" ] ) )
		{
			if( g.gameType.id == 3 && g.goal != null && g.goal.contentId != null && g.status == 1 )
			{
				if( !_activeBotGames.ContainsKey( (long)g.goal.contentId ) )
				{
					_activeBotGames[ (long)g.goal.contentId ] = g;
				}
			}
		}
		
		// Set for any successful reply, open or closed, which lets PopulateCampaigns skip its own
		// fetch later.
		_hasBotGames = true;
		
		if( ( games || challenges ) )
		{
			
			List<CogDraggableObject> gamesList = new List<CogDraggableObject>();
			
			int numGames = ((List<CogNetwork.GameService.Game>)notificationData["games"]).Count;
			
			print( "There are " + numGames + " games   open: " + openRequest );
			
			if( games )
			{
				// Closed reply: completed listings are updated or added in place, then sorted and
				// counted, and the method returns before the challenge, pruning and bot-wait steps
				// below.
				if( !openRequest )
				{
					// repopulate closed list
					foreach( CogNetwork.GameService.Game g in ( (List<CogNetwork.GameService.Game> )notificationData[ "games" ] ) )
					{
						bool hasGame = false;
						
						// Games of type 3 are never added to the completed list.
						if( g.gameType.id == 3 )
						{
							continue;
						}
						
						// The inner loop does not stop at the first match, so every listing with
						// this game id gets the update.
						foreach( CogDraggableObject obj in completedGamesDragArea.GetObjectsForActiveGroup() )
						{
							CogCurrentGameListingController listing = obj.GetComponent<CogCurrentGameListingController>();
							if( listing != null )
							{
								if( listing.GameInfo != null && listing.GameInfo.gameId == g.gameId )
								{
									hasGame = true;
									RefreshGameListing( listing, g.turns, g.currentTurn, g.dateModified );
								}
							}
						}
						
						if( !hasGame )
						{
							completedGamesDragArea.AddEntry( CreateGameListing( g, true ), _dragAreaGroupName, -1, true );
						}
					}
					
					completedGamesDragArea.Sort( false, "none" );
					
					CheckGameCount();
					return;
				}
				else 
				{
					// Open reply: type 3 games that carry a goal are left out of the current list;
					// they are the campaign-level games recorded above. Type 3 games without a
					// goal are listed.
					foreach( CogNetwork.GameService.Game g in ( (List<CogNetwork.GameService.Game> )notificationData[ "games" ] ) )
					{
						bool hasGame = false;
						if( g.gameType.id == 3 )
						{
							if( g.goal != null )
							{
								continue;
							}
						}
						
						foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
						{
							CogCurrentGameListingController listing = obj.GetComponent<CogCurrentGameListingController>();
							if( listing != null )
							{
								if( listing.GameInfo != null && listing.GameInfo.gameId == g.gameId )
								{
									hasGame = true;
									RefreshGameListing( listing, g.turns, g.currentTurn, g.dateModified );
								}
							}
						}
						
						if( !hasGame )
						{
							// New listings are collected and added together after sorting, rather
							// than one by one.
							gamesList.Add( CreateGameListing( g, false ) );
						}
					}
				}
			}
			
			
			if( challenges )
			{
				// Challenges are matched to existing challenge listings by challenge id; unmatched
				// ones get a new pending listing.
				foreach( CogNetwork.GameService.Challenge c in ( (List<CogNetwork.GameService.Challenge> )notificationData[ "challenges" ] ) )
				{
					bool hasChallenge = false;
					foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
					{
						CogChallengeGameListingController listing = obj.GetComponent<CogChallengeGameListingController>();
						if( listing != null )
						{
							if( listing.GameInfo != null && listing.GameInfo.id == c.id )
							{
								hasChallenge = true;
							}
						}
					}

					if( !hasChallenge )
						gamesList.Add( CreateChallengeGameListing( c ) );
				}
			}
			
			// Sorts with the listings' default comparison so new entries go in as a block in that
			// order.
			gamesList.Sort();
			
			// AddGamesListToDragArea routes each listing by its state: queued and in-progress
			// games to the current area, status 2 games to the completed area.
			AddGamesListToDragArea( gamesList );
			
			// Prunes the current area: a game listing stays if it is queued or its game id is in
			// this reply, a challenge listing stays if its id is in the reply's challenges, and
			// any other listing is removed.
			foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
			{
				bool hasGame = false;
				
				CogCurrentGameListingController listing = obj.GetComponent<CogCurrentGameListingController>();
				if( listing != null )
				{
					foreach( CogNetwork.GameService.Game g in ( (List<CogNetwork.GameService.Game> )notificationData[ "games" ] ) )
					{
						if( listing.Queued || listing.GameInfo.gameId == g.gameId )
						{
							hasGame = true;
						}
					}
				}
				
				CogChallengeGameListingController challengeListing = obj.GetComponent<CogChallengeGameListingController>();
				if( challengeListing != null )
				{
					foreach( CogNetwork.GameService.Challenge c in ( (List<CogNetwork.GameService.Challenge> )notificationData[ "challenges" ] ) )
					{
						if( challengeListing.GameInfo.id == c.id )
						{
							hasGame = true;
						}
					}
				}
				
				if( !hasGame )
				{
					currentGamesDragArea.RemoveEntry( obj, true );
				}
			}
			
			_hasShownCallToAction = false;
		}
		else
		{
			// An empty reply clears the current list only when no queue entries are known and the
			// reply is for the open list, so queued listings survive an empty response.
			if(TimesQueued() <= 0)
			{
				if( openRequest )
				{
					_hasShownCallToAction = false;
					currentGamesDragArea.RemoveAllEntries();
				}
				
				print( "There are no games" );
			}
		}
		
		// Updates the empty labels once every expected reply has been counted.
		CheckGameCount();
		
		// The campaign chain continues only after a successful open-list reply; closed replies
		// returned earlier.
		if( _waitingForBotGames )
		{
			OnBotGamesRetrieved();
		}
	}
	
	/// <summary>
	/// Advances each matching listing by one turn and marks it as the player's turn; the
	/// notification's ordinal is only logged. A listing at 4 turns becomes 5.
	/// </summary>
	private void OnTurnEnded( Dictionary<string,object> notificationData )
	{
		List<CogNetwork.GameService.EndTurnNotification> notifications = (List<CogNetwork.GameService.EndTurnNotification>)notificationData[ "turnsEnded" ];
		
		foreach( CogNetwork.GameService.EndTurnNotification notification in notifications )
		{
			foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
			{
				CogCurrentGameListingController listing = obj.GetComponent<CogCurrentGameListingController>();
				if( listing != null)
				{
					if( listing.GameInfo != null && listing.GameInfo.gameId == notification.gameId )
					{
						Debug.Log( "turn going to " + notification.ordinal + " vs " + listing.GameInfo.turns );
						RefreshGameListing( listing, listing.GameInfo.turns + 1, true );
					}
				}
			}
		}
		
		currentGamesDragArea.Sort( false, _dragAreaGroupName );
	}
	
	/// <summary>
	/// Waits until all expected replies have arrived, so the no-games text is not shown while a
	/// second reply could still add listings. A counter below zero also passes.
	/// </summary>
	private void CheckGameCount()
	{
		if( _outstandingRequests > 0 )
		{
			return;
		}
		
		HasCurrentGames( currentGamesDragArea.GetCount( _dragAreaGroupName ) > 0 );
		HasCompletedGames( completedGamesDragArea.GetCount( _dragAreaGroupName ) > 0 );
	}
	
	/// <summary>
	/// Each call loads and instantiates a new prefab; the ranked flag comes from the game itself.
	/// </summary>
	public CogDraggableObject CreateGameListing( CogNetwork.GameService.Game game, bool completed )
	{
		GameObject listing = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing" ) );
		CogCurrentGameListingController controller = listing.GetComponent<CogCurrentGameListingController>();
		controller.PopulateGameListing( game, game.ranked, completed );
		
		return controller;
	}
	
	public CogDraggableObject CreateChallengeGameListing( CogNetwork.GameService.Challenge challenge )
	{
		GameObject listing = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing_PendingChallenge" ) );
		CogChallengeGameListingController controller = listing.GetComponent<CogChallengeGameListingController>();
		controller.PopulateGameListing( challenge );
		
		return controller;
	}
	
	/// <summary>
	/// Adds a prompt listing whose button sends actionNotification as its message; the names
	/// HasCurrentGames passes match notifications subscribed in Start. A null text argument leaves
	/// the prefab's text unchanged.
	/// </summary>
	public void CreateCallToActionListing( string header, string message, string actionLabel, string actionNotification, string closingPref, CogDragArea dragArea = null, string groupName = "" )
	{
		// The group name is used only when a drag area is given; with no drag area the listing
		// goes to the current area under _dragAreaGroupName.
		if( string.IsNullOrEmpty( groupName ) )
			groupName = _dragAreaGroupName;
		
		GameObject callToActionPref = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing_CallToAction" ) );
		CogTextMesh headerLabel = ( callToActionPref.transform.FindChild( "HeaderLabel" ) ).GetComponent<CogTextMesh>() as CogTextMesh;
		CogTextMesh messageLabel = ( callToActionPref.transform.FindChild( "MessageLabel" ) ).GetComponent<CogTextMesh>() as CogTextMesh;
		CogTextMesh actionLabelTextMesh = ( ( callToActionPref.transform.FindChild( "ActionButton" ) ).FindChild( "Label" ) ).GetComponent<CogTextMesh>() as CogTextMesh;
		CogButton actionButton = ( callToActionPref.transform.FindChild( "ActionButton" ) ).GetComponent<CogButton>() as CogButton;
		if( actionNotification != null )
		{
			actionButton.messageName = actionNotification;
		}
		if( header != null )
			headerLabel.SetPreParsedText(header);
		if( message != null )
			messageLabel.SetPreParsedText(message);
		if( actionLabel != null )
			actionLabelTextMesh.SetPreParsedText(actionLabel);
		
		if( dragArea == null )
			currentGamesDragArea.AddEntry( callToActionPref, _dragAreaGroupName, -1, true );
		else
			dragArea.AddEntry( callToActionPref, groupName, -1, true );
		
		CogCallToActionGameListingController controller = callToActionPref.GetComponent<CogCallToActionGameListingController>();
		// ClosingPref is set after the listing has been added.
		controller.ClosingPref = closingPref;
	}
	
	/// <summary>
	/// Queued listings are the entries OnMatchmakerChecked adds and removes to match queue counts;
	/// SetQueued is what makes pruning and routing keep them in the current area.
	/// </summary>
	public CogDraggableObject CreateQueuedListing()
	{
		GameObject listing = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing_InQueue" ) );
		CogCurrentGameListingController controller = listing.GetComponent<CogCurrentGameListingController>();
		controller.SetQueued();
		return controller;
	}
	
	public CogDraggableObject CreateTutorialListing( CogLevelData data, bool completed, bool active = true, CogNetwork.GameService.Game game = null )
	{
		GameObject listing = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing_Tutorial" ) );
		CogTutorialGameListingController controller = listing.GetComponent<CogTutorialGameListingController>();
		controller.PopulateGameListing( data, completed, active, game );
		
		return controller;
	}
	
	public CogDraggableObject CreateCamapaignLevelListing( CogLevelData data, bool completed, bool active = true, CogNetwork.GameService.Game game = null )
	{
		GameObject listing = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing_CampaignLevel" ) );
		CogCampaignLevelListingController controller = listing.GetComponent<CogCampaignLevelListingController>();
		controller.PopulateGameListing( data, completed, active, game );
		
		return controller;
	}
	
	/// <summary>
	/// The notification name is passed to the campaign listing; this menu passes
	/// "cogLoadCampaignListings", which Start routes to OnLoadCampaign.
	/// </summary>
	public CogDraggableObject CreateCampaignListing( string notification, CogCampaignData campaign, bool completed )
	{
		GameObject listing = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/CurrentGames/GameListing_Campaign" ) );
		CogCampaignGameListingController controller = listing.transform.GetComponent<CogCampaignGameListingController>();
		controller.Initialize( notification, campaign, completed );
		
		return controller;
	}
	
	/// <summary>
	/// Routing order: queued first, then status 2 to the completed area, other games to the current
	/// area, and listings without a game controller, such as challenges, to the current area.
	/// </summary>
	private void AddGamesListToDragArea( List<CogDraggableObject> gamesList )
	{
		foreach( CogDraggableObject obj in gamesList )
		{
			CogCurrentGameListingController gameListing = obj.GetComponent<CogCurrentGameListingController>();
			
			if( gameListing != null )
			{
				if( gameListing.Queued )
				{
					currentGamesDragArea.AddEntry( obj.gameObject, _dragAreaGroupName, -1, true );
				}
				else if( gameListing.GameInfo.status == 2 )
				{
					completedGamesDragArea.AddEntry( obj.gameObject, _dragAreaGroupName, -1, true );
				}
				else
				{
					currentGamesDragArea.AddEntry( obj.gameObject, _dragAreaGroupName, -1, true );
				}
			}
			else
			{
				// Could be a friend or challenge listing
				currentGamesDragArea.AddEntry( obj.gameObject, _dragAreaGroupName, -1, true );
			}
		}
	}
	
	/// <summary>
	/// Overload for a listing GameObject; it fetches the controller and forwards. The default
	/// dateModified of -1 is used when only turn information is known, as in OnTurnEnded.
	/// </summary>
	private void RefreshGameListing( GameObject gameListingObject, int gameTurn, bool currentTurn, long dateModified = -1 )
	{
		CogCurrentGameListingController gameListing = gameListingObject.GetComponent<CogCurrentGameListingController>();
		
		RefreshGameListing( gameListing, gameTurn, currentTurn, dateModified );
	}
	
	private void RefreshGameListing( CogCurrentGameListingController gameListing, int gameTurn, bool currentTurn, long dateModified = -1 )
	{
		gameListing.UpdateGameListing( gameTurn, currentTurn, dateModified );
	}
	
	/// <summary>
	/// Only one modal is tracked, so an existing one is destroyed before a new one is created.
	/// </summary>
	private void CreateLoadingModal( string textKey )
	{
		if( _loadingModal != null )
			DestroyLoadingModal();
		
		_loadingModal = (GameObject)GameObject.Instantiate( Resources.Load( "Menus/Dialogs/LoadingDialog" ) );
		
		CogTextMesh messageLabel = _loadingModal.transform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>();
		
		messageLabel.SetText(textKey, LocalizationSettings.LanguageFiles.Menus);
	}
	
	/// <summary>
	/// DestroyImmediate removes the modal at once, and resetting the field makes later calls
	/// no-ops. Windows that OnMatchesFound and OnChallengeAccepted store in _loadingModal are
	/// removed by this too.
	/// </summary>
	private void DestroyLoadingModal()
	{
		if( _loadingModal != null )
		{
			GameObject.DestroyImmediate( _loadingModal );
			_loadingModal = null;
		}
	}
	
	
	/// <summary>
	/// Blocked while the waiting panel is up. On the campaign page with a campaign's levels
	/// showing, back returns to the campaign list; otherwise it opens the main menu.
	/// </summary>
	void OnBackButton( CogButton source )
	{
		if( _inTimedMatchmaking ) {
			return;
		}

		if( _showingPage == GamesSubPages.SinglePlayer && campaignsDragArea.GetFirstEnabledGroup() != "campaigns" )
		{	
			OnCampaignsButton( source );
		}
		else
		{
		CogWindowController.Instance.OpenWindow( CogWindowController.Menus.MainMenu );
	}
	}
	
	/// <summary>
	/// Returns from a campaign's levels to the campaign list: -1 enables the "campaigns" group, the
	/// return button is hidden and the generic title and description are restored.
	/// </summary>
	void OnCampaignsButton( CogButton source )
	{
		SetCampaignGroupVisisble( -1 );
		
		_campaignsButton.gameObject.SetActive( false );
		
		( ( ( _campaignsGamesContent.FindChild( "BottomHalf" ) ).FindChild("Title") ).FindChild("Label") ).GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Title", LocalizationSettings.LanguageFiles.Menus);
		( ( ( _campaignsGamesContent.FindChild( "BottomHalf" ) ).FindChild("Title") ).FindChild("LabelShadow") ).GetComponent<CogTextMesh>().SetText("current.SinglePlayer.Title", LocalizationSettings.LanguageFiles.Menus);
		( ( _campaignsGamesContent.FindChild( "BottomHalf" ) ).FindChild("Description") ).GetComponent<CogTextMesh>().SetText("campaigns.description", LocalizationSettings.LanguageFiles.Campaigns);
	}
	
	/// <summary>
	/// Enables exactly one campaign group: -1 shows "campaigns", any other number shows "campaign"
	/// plus that number, and "none" is always disabled. For example 2 enables only "campaign2". It
	/// then sorts the group named "campaign" plus the number.
	/// </summary>
	private void SetCampaignGroupVisisble( int number )
	{
		campaignsDragArea.SetGroupEnabled( "none", false, true );
		campaignsDragArea.SetGroupEnabled( "campaigns", number == -1, true );
		foreach( CogCampaignData campaigns in CogDataManager.GetCampaigns() )
		{
			campaignsDragArea.SetGroupEnabled( "campaign" + campaigns.Number, number == campaigns.Number, true );
		}
		
		campaignsDragArea.Sort( false, "campaign" + number );
	}
	
	
	/// <summary>
	/// Opens a campaign's levels. The first time, goal progress is fetched and the levels are built
	/// in OnRetrievedLevelProgress; later opens use the cached goals immediately.
	/// </summary>
	private void OnLoadCampaign( Dictionary<string,object> notificationData )
	{
		_campaign = (CogCampaignData)notificationData[ "campaign" ];
		
		if( _levelGoals == null )
		{
			CreateLoadingModal( "current.Tutorial.Progress" );
			// This listener is added only for this request and removed by OnRetrievedLevelProgress
			// when the reply arrives.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogGoalsChecklistRetrieved", OnRetrievedLevelProgress );
			CogNetwork.AccountService.GetGoalsChecklistRequest request = new CogNetwork.AccountService.GetGoalsChecklistRequest();
			request.goalTypeIds = new List<long>();
			request.goalTypeIds.Add( 12 ); // campaigns = 12
			CogNetwork.CogNetworkController.Instance.Send( request );
		}
		else 
		{
			PopulateLevelsForCampaign();
		}
	}
	
	/// <summary>
	/// Removes its own listener first so only one reply is handled. On success it rebuilds the goal
	/// map, where a repeated goal name keeps the last item; on failure _levelGoals stays null, so
	/// the next campaign opened fetches again.
	/// </summary>
	private void OnRetrievedLevelProgress( Dictionary<string,object> notificationData )
	{
		DestroyLoadingModal();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGoalsChecklistRetrieved", OnRetrievedLevelProgress );
		bool success = (bool)notificationData[ "success" ];
		if( success )
		{
			_levelGoals = new Dictionary<string, CogNetwork.AccountService.GoalChecklistItem>();
			List<CogNetwork.AccountService.GoalChecklistItem> goalList = (List<CogNetwork.AccountService.GoalChecklistItem>)notificationData[ "goalChecklist" ];
			foreach( CogNetwork.AccountService.GoalChecklistItem goal in goalList )
			{
				_levelGoals[ goal.goal.name ] = goal;
			}
			
			PopulateLevelsForCampaign();
		}
		else 
		{
			CogWindowController.Instance.DisplayOKDialog( "ERROR", (string)notificationData["error"], "OK" );
		}
	}
	
	/// <summary>
	/// Builds a campaign's level listings once per campaign group, then shows that group and the
	/// campaign's own title and description.
	/// </summary>
	private void PopulateLevelsForCampaign()
	{
		string groupName = "campaign" + _campaign.Number;
		if( !campaignsDragArea.ContainsGroup( groupName ) )
		{
			List<CogLevelData> data = CogDataManager.GetLevelsForCampaign( _campaign );
			data.Sort();
			
			CogLevelData activeLevel = null;
			// find the first non-completed game
			foreach( CogLevelData level in data )
			{
				if( activeLevel != null && ( !_levelGoals.ContainsKey( level.GoalKey ) || !( _levelGoals[ level.GoalKey ].count < _levelGoals[ activeLevel.GoalKey ].count ) ) )
				{
					continue;
				}
				
				activeLevel = level;
			}
			
			foreach( CogLevelData level in data )
			{
				// A level counts as complete when its goal exists with a count above zero.
				bool complete = ( _levelGoals.ContainsKey( level.GoalKey ) && _levelGoals[ level.GoalKey ].count > 0 );

				CogNetwork.GameService.Game currentGame = null;
				bool active = false;
				
				if( level.id == activeLevel.id )
				{
					active = true;
					
					// Bot games were stored under their goal content id, so the active level finds
					// its game in progress only when that id equals the level id.
					if( _activeBotGames.ContainsKey( level.id ) )
					{
						currentGame = _activeBotGames[ level.id ];
					}
				}
				campaignsDragArea.AddEntry( CreateCamapaignLevelListing( level, complete, active, currentGame ), groupName, -1, true );
			}
		}

		// Runs on both paths, so a campaign built earlier is shown again without rebuilding it.
		SetCampaignGroupVisisble( _campaign.Number );
		
		( ( ( _campaignsGamesContent.FindChild( "BottomHalf" ) ).FindChild("Title") ).FindChild("Label") ).GetComponent<CogTextMesh>().SetText(_campaign.TitleKey, _campaign.TextFile);
		( ( ( _campaignsGamesContent.FindChild( "BottomHalf" ) ).FindChild("Title") ).FindChild("LabelShadow") ).GetComponent<CogTextMesh>().SetText(_campaign.TitleKey, _campaign.TextFile);
		( ( _campaignsGamesContent.FindChild( "BottomHalf" ) ).FindChild("Description") ).GetComponent<CogTextMesh>().SetText(_campaign.DescriptionKey, _campaign.TextFile);
		_campaign = null;
	}
	
	/// <summary>
	/// First step of the campaign chain; without known bot games it sends the same two requests as
	/// a current-page refresh and waits for OnRetrievedGamesList to call OnBotGamesRetrieved.
	/// </summary>
	private void PopulateCampaigns()
	{
		if( _hasCampaigns )
			return;
		
		if( _hasBotGames )
		{
			OnBotGamesRetrieved();
		}
		else
		{
			// The flag must be set before the requests go out so the list reply knows to continue
			// the chain.
			_waitingForBotGames = true;
			
			CreateLoadingModal( "common.Loading" );

			_outstandingRequests = 2;
			CogNetwork.CogNetworkController.Instance.Send( CreateGameListRequest( CogNetwork.EGameListFilter.OPEN, -1 ) );
			CogNetwork.CogNetworkController.Instance.Send( new CogNetwork.MatchmakingService.CheckMatchmakerRequest() );
			}
	}
	
	/// <summary>
	/// Second step: ends the bot-game wait, then either fetches campaign content or, when campaigns
	/// are already loaded, goes straight to the progress request.
	/// </summary>
	private void OnBotGamesRetrieved()
	{
		_waitingForBotGames = false;

		DestroyLoadingModal();
		List<CogCampaignData> campaigns = CogDataManager.GetCampaigns();
		
		if( campaigns == null )
		{
			// Both listeners are removed by whichever of OnContentReceieved or OnContentFailed
			// runs.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNetworkNotifyContentReceived", OnContentReceieved );
			CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogNetworkNotifyContentRequestFailed", OnContentFailed );
			
			CreateLoadingModal( "current.Campaigns.Fetching" );
			List<CogNetwork.CoreDataService.TypeAndRevision> reqs = new List<CogNetwork.CoreDataService.TypeAndRevision>();
			
			CogNetwork.CoreDataService.TypeAndRevision tnr = new CogNetwork.CoreDataService.TypeAndRevision();
			tnr.contentTypeId = 17; // scenario_fourdestinies
			tnr.revision = 0;
			reqs.Add( tnr );
			
			tnr = new CogNetwork.CoreDataService.TypeAndRevision();
			tnr.contentTypeId = 18; // scenario_campaign
			tnr.revision = 0;
			reqs.Add( tnr );
			
			// Both content types are requested from revision 0.
			CogDataManager.Fetch( reqs );
		}
		else
		{
			// OnContentReceieved does not read its argument, so passing null is fine here.
			OnContentReceieved( null );
		}
	}

	/// <summary>
	/// Third step: replaces the modal and requests goal progress of type 11; the reply goes to
	/// OnCampaignProgressRetrieved.
	/// </summary>
	void OnContentReceieved( Dictionary<string, object> notificationData )
	{
		DestroyLoadingModal();
		CreateLoadingModal( "current.Tutorial.Progress" );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogGoalsChecklistRetrieved", OnCampaignProgressRetrieved );
		CogNetwork.AccountService.GetGoalsChecklistRequest request = new CogNetwork.AccountService.GetGoalsChecklistRequest();
		request.goalTypeIds = new List<long>();
		request.goalTypeIds.Add( 11 );
		CogNetwork.CogNetworkController.Instance.Send( request );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNetworkNotifyContentReceived", OnContentReceieved );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNetworkNotifyContentRequestFailed", OnContentFailed );

	}
	
	/// <summary>
	/// Shows the server error and drops both content listeners, so a later attempt subscribes again
	/// from a clean state.
	/// </summary>
	void OnContentFailed( Dictionary<string,object> notificationData )
	{
		DestroyLoadingModal();
		CogWindowController.Instance.DisplayOKDialog( "ERROR", (string)notificationData["error"], "OK" );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNetworkNotifyContentReceived", OnContentReceieved );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNetworkNotifyContentRequestFailed", OnContentFailed );
	}
	
	/// <summary>
	/// Removes its listener before checking success, so a failure does not leave it subscribed.
	/// </summary>
	void OnCampaignProgressRetrieved( Dictionary<string,object> notificationData )
	{
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGoalsChecklistRetrieved", OnCampaignProgressRetrieved );
		DestroyLoadingModal();
		bool success = (bool)notificationData[ "success" ];
		if( success )
		{
			OnCampaignsRetrieved( (List<CogNetwork.AccountService.GoalChecklistItem>)notificationData[ "goalChecklist" ] );
		}
		else 
		{
			CogWindowController.Instance.DisplayOKDialog( "ERROR", (string)notificationData["error"], "OK" );
		}
	}
	
	/// <summary>
	/// Final step: rebuilds the campaign list with completion state, shows it, and optionally opens
	/// one campaign.
	/// </summary>
	void OnCampaignsRetrieved( List<CogNetwork.AccountService.GoalChecklistItem> goalCheckList )
	{
		// The old "campaigns" group is removed first so a rebuild does not add duplicate listings.
		campaignsDragArea.RemoveGroup( "campaigns" );
		Dictionary<string, CogNetwork.AccountService.GoalChecklistItem> itemLookup = new Dictionary<string, CogNetwork.AccountService.GoalChecklistItem>();
		
		foreach( CogNetwork.AccountService.GoalChecklistItem item in goalCheckList )
		{
			itemLookup[ item.goal.name ] = item;
		}
		
		CogCampaignData launchCampaign = null;
		// A secondary page number above zero names a campaign to open once the list is built.
		int desiredCampaign = CogWindowController.Instance.GetSecondaryPageToLoad();
		
		List<CogCampaignData> campaigns = CogDataManager.GetCampaigns();
		foreach( CogCampaignData campaign in campaigns )
		{
			// Dev-only campaigns are neither listed nor opened through the secondary page.
			if (campaign.DevOnly)
				continue;

			if( desiredCampaign > 0 && campaign.Number == desiredCampaign )
			{
				launchCampaign = campaign;
			}
			
			bool complete = ( itemLookup.ContainsKey( campaign.GoalKey ) && itemLookup[ campaign.GoalKey ].count > 0 );
			campaignsDragArea.AddEntry( CreateCampaignListing( "cogLoadCampaignListings", campaign, complete ), "campaigns", -1, true );
		}
		
		SetCampaignGroupVisisble( -1 );

		campaignsDragArea.Sort( false, "none" );

		// The requested campaign is opened through the same handler a listing press uses, with the
		// notification data built locally.
		if( launchCampaign != null )
		{
			Dictionary<string,object> notificationData2 = new Dictionary<string, object>();
			notificationData2[ "campaign" ] = launchCampaign;
			
			OnLoadCampaign( notificationData2 );
		}
	}
	
	/// <summary>
	/// On success opens the bot match dialog with the new game id and requests that game with
	/// ordinal -1; on failure shows the error text.
	/// </summary>
	private void OnSkirmishMatchFound( Dictionary<string, object> notificationData )
	{
		bool success = (bool)notificationData[ "success" ];
		
		if( !success )
		{
			ShowError( notificationData, "Unable to create a skirmish match" );
			return;
		}
		
		long gameId = (long)notificationData[ "gameId" ];
		
		GameObject dialog = CogWindowController.Instance.OpenWindow( "Menus/CurrentGames/BotMatchFoundDialog", true, true );
		
		CogCurrentGamesJoinMatchController controller = dialog.GetComponent<CogCurrentGamesJoinMatchController>();
		controller.GameId = gameId;

		CogNetwork.GameService.GetGameRequest req = new CogNetwork.GameService.GetGameRequest();
		req.gameId = gameId;
		req.ordinal = -1;
		req.clientVersion = "1.0.10";
		CogNetwork.CogNetworkController.Instance.Send( req );
	}
	
	// Tutorials
	private void PopulateTutorials()
	{
		if( _hasTutorials )
			return;
		
		CreateLoadingModal( "current.Tutorial.Progress" );
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogGoalsRetrieved", OnTutorialGoalsRetrieved );
		List<CogLevelData> levels = CogDataManager.GetTutorialData();
		List<long> goalIds = new List<long>();
		foreach( var level in levels )
		{
			goalIds.Add( CogGoalsController.Instance.GetIdForGoal( level.GoalKey ) );
		}
		CogNetwork.AccountService.GetCompletedGoalsRequest request = new CogNetwork.AccountService.GetCompletedGoalsRequest();
		request.goalIds = goalIds;
		CogNetwork.CogNetworkController.Instance.Send( request );
	}
	
	/// <summary>
	/// Removes its listener on both paths. A failure passes an empty message to ShowError, which
	/// only affects the current and completed pages, and leaves _hasTutorials false.
	/// </summary>
	private void OnTutorialGoalsRetrieved( Dictionary<string, object> notificationData )
	{
		bool success = (bool)notificationData[ "success" ];
		
		if( !success )
		{
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGoalsRetrieved", OnTutorialGoalsRetrieved );
			DestroyLoadingModal();
			ShowError( notificationData, string.Empty );
			return;
		}
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGoalsRetrieved", OnTutorialGoalsRetrieved );
		
		List<CogNetwork.AccountService.UserGoal> goals = (List<CogNetwork.AccountService.UserGoal>)notificationData[ "goals" ];
		
		List<CogLevelData> levels = CogDataManager.GetTutorialData();
		
		// A tutorial is completed when a returned goal with its key has a completion date; the
		// inner loop stops at the first such goal.
		foreach( CogLevelData level in levels )
		{
			bool completed = false;
			foreach( CogNetwork.AccountService.UserGoal goal in goals )
			{
				if( goal.goal.name == level.GoalKey )
				{
					if( goal.dateCompleted != null )
					{
						completed = true;
						break;
					}
				}
			}
			
			tutorialGamesDragArea.AddEntry( CreateTutorialListing( level, completed ), "tutorials", -1, true );
		}
		
		tutorialGamesDragArea.Sort( false, "none" );
		
		// Set only after the listings exist, so a failed request lets a later visit try again.
		_hasTutorials = true;
		
		DestroyLoadingModal();
	}
	
	// Matchmaking
	private void HideMatchmakingQueue()
	{
		_inTimedMatchmaking = false;
		_rankedMatchmaking = false;
		_timedGameId = 0;
		currentGamesDragArea.gameObject.SetActive( true );
		WaitingContent.gameObject.SetActive( false );
		FriendlyButton.SetEnabled( true );
		RankedButton.SetEnabled( true );
		_skirmishButton.SetEnabled( true );
		_backButton.SetEnabled( true );
	}
	
	/// <summary>
	/// Enters the waiting state: hides the current list and empty labels, disables navigation and
	/// new-game buttons, and sets panel texts for the ranked queue or a pending timed challenge.
	/// </summary>
	private void ShowMatchmakingQueue( bool ranked )
	{
		_inTimedMatchmaking = true;
		_rankedMatchmaking = ranked;
		currentGamesDragArea.gameObject.SetActive( false );
		WaitingContent.gameObject.SetActive( true );
		FriendlyButton.SetEnabled( false );
		RankedButton.SetEnabled( false );
		_skirmishButton.SetEnabled( false );
		_backButton.SetEnabled( false );
		_noCurrentGamesLabel.gameObject.SetActive( false );
		_noCompletedGamesLabel.gameObject.SetActive( false );

		if (ranked) {
			WaitingLabel.SetText ("queue.rankedqueue", LocalizationSettings.LanguageFiles.Menus);
			LeaveQueueButtonLabel.SetText ("queue.leave", LocalizationSettings.LanguageFiles.Menus);
		} else {
			WaitingLabel.SetText ("current.WaitingAccept", LocalizationSettings.LanguageFiles.Menus);
			LeaveQueueButtonLabel.SetText ("common.Cancel", LocalizationSettings.LanguageFiles.Menus);
		}
	}
	
	/// <summary>
	/// Refreshes the current list first, then opens a dialog for the first match that needs the
	/// player.
	/// </summary>
	private void OnMatchesFound( Dictionary<string, object> notificationData )
	{
		Refresh( true, false, false, false, false );
		List<CogNetwork.MatchmakingService.MatchFoundNotification> notifications = (List<CogNetwork.MatchmakingService.MatchFoundNotification>)notificationData[ "matches" ];
		
		foreach( CogNetwork.MatchmakingService.MatchFoundNotification notification in notifications )
		{
			// Game type 101 opens the loading-game window at once and stores it in _loadingModal,
			// so DestroyLoadingModal can remove it; the loop then continues with later matches.
			if( notification.gameTypeId == 101 )
			{
				// Timed
				CogGameManager.Instance.CurrentPlayer = notification.currentTurn;
				this._loadingModal = CogWindowController.Instance.OpenWindow( "Menus/Dialogs/LoadingGameDialog", true, false );
				CogLoadGameDialog loadGameScript = this._loadingModal.AddComponent<CogLoadGameDialog>();
				loadGameScript.GameId = notification.gameId;
			}
			else if( notification.currentTurn )
			{
				CogWindowController.Instance.CloseAllModals();
				GameObject dialog = CogWindowController.Instance.OpenWindow( "Menus/CurrentGames/MatchFoundDialog", true, true );
				
				CogCurrentGamesJoinMatchController controller = dialog.GetComponent<CogCurrentGamesJoinMatchController>();
				controller.GameId = notification.gameId;
				return;
			}
		}
	}
	
	/// <summary>
	/// Counts a successful queue entry: type 101 shows the ranked waiting panel, any other type
	/// adds one queued listing to the current list. Entering type 1 twice gives a count of 2 and
	/// two queued listings. Failed entries change nothing.
	/// </summary>
	private void OnMatchmakerEntered( Dictionary<string, object> notificationData )
	{
		bool success = (bool)notificationData[ "success" ];
		
		if( success )
		{
			long gameTypeId = (long)notificationData[ "gameTypeId" ];
			
			if( _matchmakerCounts.ContainsKey( gameTypeId ) )
			{
				_matchmakerCounts[ gameTypeId ] ++;
			}
			else
			{
				_matchmakerCounts[ gameTypeId ] = 1;
			}
			
			if( gameTypeId == 101 )
			{
				ShowMatchmakingQueue( true );
			}
			else 
			{
				List<CogDraggableObject> gamesList = new List<CogDraggableObject>();
				gamesList.Add( CreateQueuedListing() );
				
				AddGamesListToDragArea( gamesList );
				
				CheckGameCount();
			}
		}
	}
	
	private void OnMatchmakingRequested( Dictionary<string, object> notificationData )
	{
		MatchmakingRequested();
	}
	
	/// <summary>
	/// Skirmish opens deck selection for a bot game with default AI scenario data (level id -1);
	/// any other source goes to the ranked game-type dialog.
	/// </summary>
	private void OnMatchmakingPressed( CogButton source )
	{
		if( source == _skirmishButton )
		{
			// don't allow skirmish games to be started if a matchmakingtimed game is in progress
			if( _inTimedMatchmaking ) {
				return;
			}

			CogHeroSelectionController.DeckSelectionType deckSelectionType = CogHeroSelectionController.DeckSelectionType.Matchmaking;
			CogLevelData botData = null;
			if( source == _skirmishButton )
			{
				CogGameManager.Instance.CurrentGameType = CogConstants.GameType.Bot;
				deckSelectionType = CogHeroSelectionController.DeckSelectionType.Skirmish;
				
				botData = new CogLevelData();
				botData.ScenarioFolder = "Scenarios/AI";
				botData.ScenarioName = "default";
				botData.id = -1;
			}
			GameObject heroSelect = CogWindowController.Instance.OpenWindow( "Menus/DeckSelection/DeckSelection", false, false );
			CogHeroSelectionController heroSelector = heroSelect.GetComponent<CogHeroSelectionController>();
			heroSelector.FromCurrentGamesMenu = true;
			heroSelector.SetDeckSelectionType( deckSelectionType, botData);
		}
		else
		{
			MatchmakingRequested();
		}
	}

	/// <summary>
	/// Opens the ranked game-type dialog unless the waiting panel is up.
	/// </summary>
	private void MatchmakingRequested()
	{		
		if( _inTimedMatchmaking ) 
			return;

		CogWindowController.Instance.OpenWindow( "Menus/Dialogs/RankedGameTypeDialog", true, false );
	}

	/// <summary>
	/// Ranked waiting leaves the matchmaking queue; otherwise the queue controller's timed
	/// challenge is rescinded. The panel is hidden later, when the left-matchmaker or rescinded
	/// notification arrives.
	/// </summary>
	private void OnLeaveQueue( CogButton source ) {
		if (this._rankedMatchmaking) {
			CogGameQueueController.Instance.LeaveMatchmakingQueue(true);
		} else {
			CogGameQueueController.Instance.RescindChallenge(CogGameQueueController.Instance.TimedChallengeId);
		}
	}
	
	/// <summary>
	/// Only a successful leave of game type 101 hides the panel; other types are left to the next
	/// matchmaker check.
	/// </summary>
	private void OnLeftMatchmaker ( Dictionary<string, object> notificationData ) {
		bool success = (bool)notificationData["success"];
		long gameTypeId = (long)notificationData["gameTypeId"];
		if (success && gameTypeId == 101) {
			HideMatchmakingQueue();
		}
	}
	
	/// <summary>
	/// Returns false, so HasCurrentGames adds no call-to-action listings.
	/// </summary>
	public bool ShouldShowCallToAction()
	{
		return false;
	}
	
	/// <summary>
	/// Three outcomes: with games the label is hidden and the list sorted; with none and no waiting
	/// panel the no-games text is shown; with none while waiting the label stays hidden because the
	/// panel covers it.
	/// </summary>
	public void HasCurrentGames( bool hasGames )
	{
		if( hasGames )
		{
			if( ShouldShowCallToAction() )
			{
				CreateCallToActionListing( "Create New Game", "Ranked Game", "Join", "RankedGame", "ClosedSinglePlayerCallToAction" );
				CreateCallToActionListing( "Create New Game", "Challenge Friend", "Challenge", "ChallengeFriend", "ClosedRealTimeCallToAction" );
			}
			
			_noCurrentGamesLabel.gameObject.SetActive( false );
			currentGamesDragArea.Sort( false, _dragAreaGroupName );
		}
		else if( !_inTimedMatchmaking )
		{
			_noCurrentGamesLabel.SetText("current.NoGames", LocalizationSettings.LanguageFiles.Menus);
			_noCurrentGamesLabel.gameObject.SetActive( true );
		}
		else
		{
			_noCurrentGamesLabel.gameObject.SetActive( false );
		}
	}
	
	private void OnRetryCurrent( CogButton source )
	{
		Refresh( true, false, false, false, false );
	}
	
	private void OnRefreshCurrentGames( Dictionary<string,object> notificationData )
	{
		Refresh( true, false, false, false, false );
	}
	
	private void OnGameEnded( Dictionary<string,object> notificationData )
	{
		Refresh( true, false, false, false, false );
	}
	
	/// <summary>
	/// Reconciles queue listings with server counts per game type; its reply is one of the two that
	/// Refresh and PopulateCampaigns expect.
	/// </summary>
	private void OnMatchmakerChecked( Dictionary<string, object> notificationData )
	{
		// Decremented before the success check so a failure still lets the counter reach zero.
		_outstandingRequests --;
		
		bool success = (bool)notificationData[ "success" ];
		
		if( !success )
		{
			ShowError( notificationData, "An error occurred trying to retrieve your games" );
			return;
		}
		
		List<CogNetwork.MatchmakingService.MatchmakerCheckMessage> counts = notificationData[ "counts" ] as List<CogNetwork.MatchmakingService.MatchmakerCheckMessage>;
		
		foreach( CogNetwork.MatchmakingService.MatchmakerCheckMessage message in counts )
		{
			Debug.Log( "Queue Game Type " + message.gameTypeId + " has " + message.count );
			
			int count = message.count;
			
			// A type seen for the first time starts at 0 so the comparisons below have a stored
			// value.
			if( !_matchmakerCounts.ContainsKey( message.gameTypeId ) )
			{
				_matchmakerCounts[ message.gameTypeId ] = 0;
			}
			
			if( message.gameTypeId == 1 )
			{
				// Fewer entries than stored: removes up to the difference in queued listings,
				// scanning the group in order. Stored 3 with server 1 removes at most 2.
				if( count < _matchmakerCounts[ message.gameTypeId ] )
				{
					// remove existing queued games
					List<CogDraggableObject> toRemove = new List<CogDraggableObject>();
					
					foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForGroup( _dragAreaGroupName ) )
					{
						if( toRemove.Count >= _matchmakerCounts[ message.gameTypeId ] - count )
						{
							break;
						}
						if( obj is CogCurrentGameListingController && ( (CogCurrentGameListingController)obj ).Queued )
						{
							toRemove.Add( obj );
						}
					}
					
					foreach( CogDraggableObject obj in toRemove )
					{
						currentGamesDragArea.RemoveEntry( obj, true );
					}
				}
				else 
				{
					List<CogDraggableObject> gamesList = new List<CogDraggableObject>();
					
					// More or equal: adds the difference as queued listings. Stored 0 with server
					// 2 adds 2; equal counts add none.
					for( int i = 0; i < count - _matchmakerCounts[ message.gameTypeId ]; i++ )
					{
						gamesList.Add( CreateQueuedListing() );
					}
					
					AddGamesListToDragArea( gamesList );
				}
			}
			else if( message.gameTypeId == 101 )
			{
				// A type 101 count above zero shows the ranked waiting panel if it is not already
				// up, so it reappears when the menu is reopened during a queue.
				if( message.count > 0 && !this._inTimedMatchmaking ) {
					ShowMatchmakingQueue( true );
				}
			}

			// The server count replaces the stored one for every type, including types other than
			// 1 and 101.
			_matchmakerCounts[ message.gameTypeId ] = count;
		}
		
		CheckGameCount();
	}
	
	/// <summary>
	/// Hides or shows the completed page's empty label; the no-completed text replaces any loading
	/// or error text.
	/// </summary>
	public void HasCompletedGames( bool hasGames )
	{
		if( hasGames )
		{
			_noCompletedGamesLabel.gameObject.SetActive( false );
			completedGamesDragArea.Sort( false, "none" );
		}
		else
		{
			_noCompletedGamesLabel.SetText("current.NoCompleted", LocalizationSettings.LanguageFiles.Menus);
			_noCompletedGamesLabel.gameObject.SetActive( true );
		}
	}
	
	private void OnRetryCompleted( CogButton source )
	{
		Refresh( false, true, false, false, false );
	}
	
	/// <summary>
	/// Refreshes the current list only if at least one incoming challenge has no listing yet,
	/// matched by queue id.
	/// </summary>
	private void OnChallengeReceived( Dictionary<string,object> notificationData )
	{
		Debug.Log( "challenge received" );
		List<CogNetwork.MatchmakingService.ChallengeReceivedNotification> notifications = (List<CogNetwork.MatchmakingService.ChallengeReceivedNotification>)notificationData[ "challenges" ];
		bool refresh = false;
		
		foreach( CogNetwork.MatchmakingService.ChallengeReceivedNotification notification in notifications )
		{
			bool hasChallenge = false;
			
			foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
			{
				CogChallengeGameListingController listing = obj.GetComponent<CogChallengeGameListingController>();
				if( listing != null )
				{
					if( listing.GameInfo != null && listing.GameInfo.id == notification.gameQueueId )
					{
						hasChallenge = true;
						break;
					}
				}
			}
			
			if( !hasChallenge )
			{
				refresh = true;
			}
		}
		
		if( refresh )
		{
			Refresh( true, false, false, false, false );
		}
	}

	/// <summary>
	/// Handles accepted challenges: the timed challenge this menu is waiting on opens the game at
	/// once, and other accepted challenges lose their pending listing and trigger one refresh so
	/// the new game can appear.
	/// </summary>
	private void OnChallengeAccepted( Dictionary<string,object> notificationData )
	{
		List<CogNetwork.MatchmakingService.ChallengeAcceptedNotification> notifications = (List<CogNetwork.MatchmakingService.ChallengeAcceptedNotification>)notificationData[ "challenges" ];
		bool refresh = false;
		
		foreach( CogNetwork.MatchmakingService.ChallengeAcceptedNotification notification in notifications )
		{
			// The match returns immediately, so later notifications in the same batch and the
			// refresh are skipped.
			if( _inTimedMatchmaking && !this._rankedMatchmaking && notification.gameQueueId == _timedGameId ) {
				CogGameManager.Instance.CurrentPlayer = false;
				this._loadingModal = CogWindowController.Instance.OpenWindow( "Menus/Dialogs/LoadingDialog", true, false );
				CogLoadGameDialog loadGameScript = this._loadingModal.AddComponent<CogLoadGameDialog>();
				loadGameScript.GameId = notification.gameId;
				return;
			}
			foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
			{
				CogChallengeGameListingController listing = obj.GetComponent<CogChallengeGameListingController>();
				if( listing != null )
				{
					if( listing.GameInfo != null && listing.GameInfo.id == notification.gameQueueId )
					{
						currentGamesDragArea.RemoveEntry( obj, true );
						refresh = true;
						break;
					}
				}
			}
		}

		if( refresh )
		{
			Refresh( true, false, false, false, false );
		}
	}
	
	/// <summary>
	/// Rejected challenges lose their pending listing without a refresh; a rejected timed challenge
	/// also closes the waiting panel.
	/// </summary>
	private void OnChallengeRejected( Dictionary<string,object> notificationData )
	{
		List<CogNetwork.MatchmakingService.ChallengeRejectedNotification> notifications = (List<CogNetwork.MatchmakingService.ChallengeRejectedNotification>)notificationData[ "challenges" ];
		
		foreach( CogNetwork.MatchmakingService.ChallengeRejectedNotification notification in notifications )
		{
			if( this._inTimedMatchmaking && !this._rankedMatchmaking && notification.gameQueueId == _timedGameId ) {
				HideMatchmakingQueue();
			} 

			foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
			{
				CogChallengeGameListingController listing = obj.GetComponent<CogChallengeGameListingController>();
				if( listing != null )
				{
					if( listing.GameInfo != null && listing.GameInfo.id == notification.gameQueueId )
					{
						currentGamesDragArea.RemoveEntry( obj, true );
						break;
					}
				}
			}
		}
	}
	
	private void OnChallengePressed( CogButton source )
	{
		RequestChallenge();
	}
	
	private void OnChallengeRequested( Dictionary<string,object> notificationData )
	{
		RequestChallenge();
	}
	
	/// <summary>
	/// Opens the friend picker unless waiting, and keeps the window so OnFriendChallenged can close
	/// it.
	/// </summary>
	private void RequestChallenge()
	{
		if( _inTimedMatchmaking ) {
			return;
		}

		_friendsList = CogWindowController.Instance.OpenWindow( "Menus/CurrentGames/FriendChallengeModal", false, false );
		CogFriendsListController listController = _friendsList.GetComponent<CogFriendsListController>();
		listController.FromCurrentGamesMenu = true;
		listController.Populate = true;
	}
	
	/// <summary>
	/// Stores the server's pending friend count; a failed reply keeps the previous count.
	/// </summary>
	private void OnPendingFriendsCountRetrieved( Dictionary<string,object> notificationData )
	{
		if( (bool)notificationData[ "success" ] == true )
		{
			_pendingFriendRequests = (long)notificationData[ "count" ];
			UpdatePendingFriendsCount();
		}
	}
	
	/// <summary>
	/// Accepting or declining a request lowers the local count by one; other successful actions
	/// only redraw the badge. The action value must be a boxed int for the cast.
	/// </summary>
	private void OnFriendAction( Dictionary<string,object> notificationData )
	{
		if( (bool)notificationData[ "success" ] == true )
		{
			CogNetwork.EFriendRelationshipAction action = (CogNetwork.EFriendRelationshipAction)(int)notificationData[ "action" ];
			
			if( action == CogNetwork.EFriendRelationshipAction.ACCEPT || action == CogNetwork.EFriendRelationshipAction.DECLINE )
			{
				_pendingFriendRequests --;
			}
			
			UpdatePendingFriendsCount();
		}
	}
	
	/// <summary>
	/// The badge shows only for counts above zero: 3 shows "3", while 0 or a negative count hides
	/// it.
	/// </summary>
	private void UpdatePendingFriendsCount()
	{
		if( _pendingFriendRequests > 0 )
		{
			_pendingFriendsLabel.SetPreParsedText( _pendingFriendRequests.ToString() );
			
			_pendingFriends.gameObject.SetActive( true );	
		}
		else 
		{
			_pendingFriends.gameObject.SetActive( false );	
		}
	}
	
	/// <summary>
	/// A successful timed challenge records its queue id, closes the friend picker and shows the
	/// non-ranked waiting panel. The current list is refreshed whatever the result.
	/// </summary>
	private void OnFriendChallenged( Dictionary<string,object> notificationData )
	{
		if( (bool)notificationData["success"] && (bool)notificationData["isTimed"] ) 
		{
			_timedGameId = (long)notificationData["gameQueueId"];
			CogWindowController.Instance.CloseWindow( _friendsList );
			ShowMatchmakingQueue( false );
		}
		
		Refresh( true, false, false, false, false );
	}
	
	/// <summary>
	/// A rescinded timed challenge closes the waiting panel; every challenge listing with the
	/// rescinded id is removed, then the list is sorted.
	/// </summary>
	private void OnChallengeRescinded( Dictionary<string,object> notificationData )
	{
		if( (bool)notificationData["success"] )
		{
			long rescindedId = (long)notificationData["id"];
			
			if( this._inTimedMatchmaking &&  !this._rankedMatchmaking && rescindedId == _timedGameId ) {
				HideMatchmakingQueue();
			}

			foreach( CogDraggableObject obj in currentGamesDragArea.GetObjectsForActiveGroup() )
			{
				CogChallengeGameListingController listing = obj.GetComponent<CogChallengeGameListingController>();
				if( listing == null )
				{
					continue;
				}
				if( listing.GameInfo.id == rescindedId )
				{
					currentGamesDragArea.RemoveEntry( obj, true );
				}
			}
			currentGamesDragArea.Sort( false, _dragAreaGroupName );
		}
	}

	/// <summary>
	/// Unsubscribes this responder from the notifications listed below so the controller stops
	/// calling handlers of a destroyed menu.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "RealTime", OnRealTimeClicked );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "SinglePlayer", OnSinglePlayerClicked );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGamesListRetrieved", OnRetrievedGamesList );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogRefreshCurrentGames", OnRefreshCurrentGames );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNotificationTurnsEnded", OnTurnEnded );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNotificationMatchesFound", OnMatchesFound );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNotificationChallengesReceived", OnChallengeReceived );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNotificationChallengesAccepted", OnChallengeAccepted );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNotificationChallengesRejected", OnChallengeRejected );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGameEnded", OnGameEnded );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogFriendChallenged", OnFriendChallenged );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogChallengeRescinded", OnChallengeRescinded );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogMatchmakerChecked", OnMatchmakerChecked );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogSkirmishMatchFound", OnSkirmishMatchFound );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogEnteredMatchmakingQueue", OnMatchmakerEntered );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogNetworkNotifyFriendAction", OnFriendAction );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogPendingFriendsCountRetrieved", OnPendingFriendsCountRetrieved );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogLoadCampaignListings", OnLoadCampaign );
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogLeftMatchmaker", OnLeftMatchmaker );
	}
}
