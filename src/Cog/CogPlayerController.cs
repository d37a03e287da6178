/*
 * Holds the logged-in player's data, friends list and balance state in a lazily created singleton.
 * LoginPlayer builds a fresh CogPlayerData, saves the credentials and sends profile and balance
 * requests through CogNetworkController. The replies arrive as notifications that the constructor
 * subscribes to. The profile and friends handlers fill in the cached state and then send their own
 * notifications ("cogProfileUpdated", "cogFriendsListRetrieved") for other code. Logout resets the
 * cached state, deletes the saved password and clears inventory, checklist and recipe state, so
 * results of any request appear only after the matching notification arrives.
 */
using System.Collections.Generic;
using System.Diagnostics;
using static CogConstants;
using CogNetwork;
using CogNetwork.AccountService;
using CogNetwork.DeckService;
using CogNetwork.ProgressionService;
using CogNetwork.Shared;
using CogNetwork.StoreService;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Interface through which the game may interact with the player.
/// </summary>
public class CogPlayerController
{
    private static CogPlayerController instance;

    /// <summary>
    /// Contains the user's data.
    /// </summary>
    private CogPlayerData _player;

    /// <summary>
    /// Contains the user's friends, empty until we actually request them.
    /// </summary>
    private List<Friend> _friends;

    /// <summary>
    /// Stores the number of friends the player has.
    /// </summary>
    private long _friendsCount;

    /// <summary>
    /// Stores whether or not we've retrieved the player's balances from the server.
    /// </summary>
    private bool _balancesRetrieved;

    /// <summary>
    /// Stores the time the player has logged in.
    /// </summary>
    protected float _loginTime = -1.0f;

    /// <summary>
    /// Assigns the singleton and subscribes the three reply handlers; since this class is not a
    /// CogSortableMonoBehaviour, its listeners go into the notification controller's plain object
    /// dictionary and stay there until removed.
    /// </summary>
    private CogPlayerController()
    {
        instance = this;
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotifyFriendsListReceived", OnFriendsListRetrieved);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogBalancesRetrieved", OnBalancesRetrieved);
        CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogProfileRetrieved", OnProfileRetrieved);
    }

    private static object lockObject = new object();
	/// <summary>
	/// Created on first use, which also registers the notification handlers.
	/// </summary>
	public static CogPlayerController Instance
	{
		get
		{
			if (instance == null)
			{
			    lock (lockObject)
			    {
                    instance = new CogPlayerController();
			    }
			}
			
			return instance;
		}
    }

    /// <summary>
    /// Contains the user's data.
    /// </summary>
    public CogPlayerData Player
    {
        get { return _player; }
    }

    public List<Friend> Friends
    {
        get { return _friends; }
    }

    public long FriendsCount
    {
        get { return _friendsCount; }
    }

    public bool BalancesRetrieved
    {
        get { return _balancesRetrieved; }
    }

    public long? AvatarId
    {
        // Null when no player is loaded or the player has no avatar id set.
        get { return _player != null ? _player.avatarId: null;  }
    }

    /// <summary>
    /// Method used to handle user login.
    /// </summary>
    public CogPlayerData LoginPlayer(long userid, string username, string password, string email = null, string facebookId = null)
    {
        // Compares against the username stored by the session: logging in as a different user
        // first runs Logout so the previous user's friends, balances, inventory and saved password
        // don't carry over; if either name is null, no logout happens.
        string prevUserName = CogSession.GetUsername();
        if (username != null && prevUserName != null && username != prevUserName)
        {
            this.Logout();
        }

        // Every login replaces the player object, even for the same user; the level starts at 0
        // until the profile reply sets it.
        _player = ScriptableObject.CreateInstance<CogPlayerData>() as CogPlayerData;
        _player.UserId = userid;
        _player.Username = username;
        _player.Password = password;
        _player.Email = email;
        _player.FacebookId = facebookId;
        this._loginTime = UnityEngine.Time.time;

        _player.PlayerLevel = 0;

        // Username and password are always saved; email only when given, so an earlier saved email
        // stays when none is passed.
        CogUtil.WriteSaveDataString("cogUsername", username);
        CogUtil.WriteSaveDataString("cogPassword", password);
        if (email != null)
        {
            CogUtil.WriteSaveDataString("cogEmail", email);
        }
        // The profile request reads _player.UserId, so it must come after _player is set; the
        // reply is handled by OnProfileRetrieved.
        this.RequestPlayerProfile();
        RequestBalanceRefresh();

        CogEventController.Instance.DispatchEvent("SESSION.LOGIN.SUCCESS", Application.platform.ToString());

        return _player;
    }

    /// <summary>
    /// Applies a profile reply only when it succeeded, a player is loaded and the userId matches;
    /// this matters because RequestPlayerProfile(long) can ask for other users' profiles, whose
    /// replies reach this same handler. "success", "ranking" and "level" are read without checks,
    /// so a reply missing them throws.
    /// </summary>
    private void OnProfileRetrieved(Dictionary<string, object> notificationData)
    {
        bool success = (bool) notificationData["success"];

        if (success == true
            && _player != null
            && notificationData.ContainsKey("userId") == true)
        {
            long id = (long) notificationData["userId"];
            if (id == _player.UserId)
            {
                int level = (int) notificationData["ranking"];
                _player.Ranking = level;
                _player.PlayerLevel = (int) notificationData["level"];

                if (notificationData.ContainsKey("avatarId"))
                {
                    _player.avatarId = (long?) notificationData["avatarId"];
                }

                if (notificationData.ContainsKey("favoriteFactionId"))
                {
                    long? factionId = (long?) notificationData["favoriteFactionId"];
                    // A null faction id maps to EFactionId value 0.
                    _player.favoriteFaction = (EFactionId)(factionId.HasValue ? (int)factionId.Value : 0);
                }

                if (notificationData.ContainsKey("favoriteHeroId"))
                {
                    _player.favoriteHero = (long?) notificationData["favoriteHeroId"];
                }

                if (notificationData.ContainsKey("factionExperience"))
                {
                    // Both faction dictionaries are created lazily and their entries are
                    // overwritten per faction rather than cleared, so factions absent from a reply
                    // keep earlier values; missing experience becomes 0 and a missing level
                    // becomes 1.
                    if (_player.FactionExperience == null)
                    {
                        _player.FactionExperience = new Dictionary<Faction, int>();
                    }

                    if (_player.FactionLevel == null)
                    {
                        _player.FactionLevel = new Dictionary<Faction, int>(); 
                    }

                    List<FactionExperience> leaderboard = (List<FactionExperience>) notificationData["factionExperience"];
                    foreach (FactionExperience itr in leaderboard)
                    {
                        _player.FactionExperience[CogUtil.ConvertFactionFromServerToClient(itr.factionId)] = itr.experience.HasValue ? itr.experience.Value : 0;
                        _player.FactionLevel[CogUtil.ConvertFactionFromServerToClient(itr.factionId)] = itr.level.HasValue ? itr.level.Value : 1;
                    }
                }

                // Sent only when the reply matched the current player.
                CogNotificationController.Instance.SendNotification("cogProfileUpdated");
            }
        }
    }

    public void RequestPlayerProfile()
    {
        if (_player != null)
        {
            RequestPlayerProfile(_player.UserId);
        }
    }

    /// <summary>
    /// Static so any user's profile can be requested; only replies matching the loaded player
    /// change state.
    /// </summary>
    public static void RequestPlayerProfile(long userId)
    {
        GetProfileRequest request = new GetProfileRequest();
        request.userId = userId;
        CogNetworkController.Instance.Send(request);
    }

    public void RequestFriends()
    {
        GetFriendsRequest request = new GetFriendsRequest();
        // Uses the Player property, so calling this before a player exists throws.
        request.userId = (long?)Player.UserId;
        CogNetworkController.Instance.Send(request);
    }

    public void RequestPageOfFriends(int page, int friendsPerPage)
    {
        GetFriendsRequest request = new GetFriendsRequest();
        request.userId = (long?) Player.UserId;
        request.page = page;
        request.resultsPerPage = (int?) friendsPerPage;
        CogNetworkController.Instance.Send(request);
    }

    public void EndSession()
    {
        // Stays -1, and no event is sent, when no login time was recorded.
        long? loginSeconds = -1;
        if (this._loginTime > -1.0f)
        {
            // Elapsed Time.time seconds are divided by 60 and rounded, so 150 seconds gives 2.5,
            // which Math.Round's default to-even rounding turns into 2.
            loginSeconds = (long)System.Math.Round((UnityEngine.Time.time - this._loginTime) / 60.0f);
            if (CogEventController.Instance != null)
            {
                CogEventController.Instance.DispatchEvent("SESSION.LOGOUT", Application.platform.ToString(), null, null, null, loginSeconds);   
            }
        }
    }

    public void PickFaction()
    {
        CogEventController.Instance.DispatchLocalMilestone("OnFirstLogin");
        // Random.Range with int arguments excludes the upper bound, so this default is 1 or 2.
        long faction = Mathf.RoundToInt(Random.Range(1, 3));

        // A saved "PickFaction" value overrides the random choice, and Convert.ToInt64 throws if
        // it isn't a number; when nothing is saved, the error is logged and the random faction is
        // kept.
        string factionRaw = CogUtil.ReadSaveDataString("PickFaction");
        if (factionRaw != null)
        {
            faction = System.Convert.ToInt64(CogUtil.ReadSaveDataString("PickFaction"));
        }
        else
        {
            CogUtil.LogError("Error] Invalid Faction from UserPrefs: " + factionRaw);
        }

        // A saved value below 1, such as 0, is logged and replaced by a new random 1 or 2.
        if (faction < 1)
        {
            CogUtil.LogError("[Error] Invalid Faction from UserPrefs: " + faction);
            faction = Mathf.RoundToInt(Random.Range(1, 3));
        }

        ChooseDeckRequest request = new ChooseDeckRequest();
        request.factionId = faction;
        CogNetworkController.Instance.Send(request);
    }

    /// <summary>
    /// Handles the deck-choice reply: reads "deckId" (throws if missing), refreshes the profile,
    /// requests that deck, then closes all modals and loads the first tutorial scenario.
    /// </summary>
    public void OnFactionPicked(Dictionary<string, object> notificationData)
    {
        long deckId = (long)notificationData["deckId"];

        this.RequestPlayerProfile();
        GetDeckRequest getDeckRequest = new GetDeckRequest();
        getDeckRequest.deckId = deckId;
        CogNetworkController.Instance.Send(getDeckRequest);

        var tutorial = CogDataManager.GetTutorialData();
        if (tutorial.Count > 0)
        {
            CogWindowController.Instance.CloseAllModals();
            var page = tutorial[0];
            CogScenarioController.Instance.LoadScenario(page, false);
        }
        else
        {
            Debug.LogError("[Error] Could Not Find Tutorial to load.");
        }
    }

    /// <summary>
    /// EndSession runs before _loginTime is reset so the logout event can still compute the session
    /// length; the player becomes an empty CogPlayerData rather than null, and the saved username
    /// is kept while the password is deleted.
    /// </summary>
    public void Logout()
    {
        CogChecklistController.Clear();
        CogRecipeController.Reset();

        this.EndSession();
        this._player = ScriptableObject.CreateInstance<CogPlayerData>() as CogPlayerData;
        this._loginTime = -1.0f;
        this._friends = null;
        this._balancesRetrieved = false;
        CogUtil.DeleteSaveData("cogPassword");
        CogInventoryManager.Instance.ClearInventory();

        CogNotificationController.Instance.SendNotification("cogUserLoggedOut");
    }

    /// <summary>
    /// Merges one page of friends into the cache: cached entries with the same source and target
    /// user ids are removed first, then the page is inserted. The break leaves the inner loop right
    /// after Remove, which is needed because continuing to enumerate _friends after changing it
    /// would throw.
    /// </summary>
    private void OnFriendsListRetrieved(Dictionary<string, object> notificationData)
    {
        bool success = (bool)notificationData["success"];

        if (success)
        {
            if (_friends == null)
            {
                _friends = new List<Friend>();
            }
            List<Friend> newFriends = (List<Friend>)notificationData["friends"];

            // remove possible duplicates
            foreach (Friend friend in newFriends)
            {
                foreach (Friend cachedFriend in _friends)
                {
                    if (friend.userIdSource == cachedFriend.userIdSource &&
                        friend.userIdTarget == cachedFriend.userIdTarget)
                    {
                        _friends.Remove(cachedFriend);
                        break;
                    }
                }
            }

            int page = (int)notificationData["page"];
            int friendsPerPage = (int)notificationData["friendsPerPage"];
            // Page 2 with 10 per page inserts at index 20; if only 15 friends are cached, Min
            // clamps the index to 15 so the page is appended.
            _friends.InsertRange(System.Math.Min(page * friendsPerPage, _friends.Count), newFriends);
            _friendsCount = (long)notificationData["friendsCount"];
            CogNotificationController.Instance.SendNotification("cogFriendsListRetrieved");
        }
    }

    /// <summary>
    /// Marks balances as retrieved on success; the balance values themselves are not read here.
    /// </summary>
    private void OnBalancesRetrieved(Dictionary<string, object> notificationData)
    {
        bool success = (bool)notificationData["success"];

        if (success)
        {
            this._balancesRetrieved = true;
        }
    }

    /// <summary>
    /// Static; sends nothing when the session isn't logged in, so BalancesRetrieved stays
    /// unchanged.
    /// </summary>
    public static void RequestBalanceRefresh()
    {
        if (CogSession.IsLoggedIn())
        {
            CogNetworkController.Instance.Send(new GetBalancesRequest());
        }
    }

    /// <summary>
    /// Ignored when no player is loaded; otherwise sets the crystal entry to the given total.
    /// </summary>
    public void SetTotalCrystals(int newTotal)
    {
        if (_player == null) return;

        _player.balances[ECurrencyType.CRYSTAL] = newTotal;
    }

    public void SetTotalCoins(int newTotal)
    {
        if (_player == null) return;

        _player.balances[ECurrencyType.GOLD_COIN] = newTotal;
    }

    /// <summary>
    /// Returns 0 when no player is loaded or there is no entry for that currency.
    /// </summary>
    public int GetTotalCrystals()
    {
        if (_player != null && _player.balances.ContainsKey(ECurrencyType.CRYSTAL))
        {
            return _player.balances[ECurrencyType.CRYSTAL];
        }

        return 0;
    }

    public int GetTotalCoins()
    {
        if (_player != null && _player.balances.ContainsKey(ECurrencyType.GOLD_COIN))
        {
            return _player.balances[ECurrencyType.GOLD_COIN];
        }

        return 0;
    }
}
