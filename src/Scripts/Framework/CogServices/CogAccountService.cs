/*
 * Declares the message shapes exchanged with a set of remote game services, one namespace per
 * service. Request classes derive from CogMessage and write a route string into the inherited
 * service field in their constructor; all other classes are plain holders of public fields with no
 * logic. A caller creates a request, fills its fields, then passes it to whatever sends CogMessage
 * instances; most request classes here have a like-named response class for the reply. No type
 * shares state, and within each namespace every route string starts with the same prefix.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CogNetwork.Shared;

namespace CogNetwork.AccountService
{
/// <summary>
/// Carries no fields at all, so nothing from a reply is kept in it; SelectAvatarResponse,
/// SetBlobResponse and SetValuesResponse below are shaped the same way.
/// </summary>
public class FriendActionResponse
{
    public FriendActionResponse()
    {
        // empty constructor
    }
}

public class GetBlobResponse
{
    public string blob;
    public GetBlobResponse()
    {
        // empty constructor
    }
}

public class GetCompletedGoalsResponse
{
    public List<UserGoal> goals;
    public GetCompletedGoalsResponse()
    {
        // empty constructor
    }
}

public class GetFriendsResponse
{
    /// <summary>
    /// count is a separate field and is not derived from friends, so this type does not keep it
    /// equal to friends.Count.
    /// </summary>
    public long count;
    public List<Friend> friends;
    public GetFriendsResponse()
    {
        // empty constructor
    }
}

public class GetGoalsChecklistResponse
{
    public List<GoalChecklistItem> goalChecklistItems;
    public GetGoalsChecklistResponse()
    {
        // empty constructor
    }
}

public class GetPendingFriendsCountResponse
{
    public long count;
    public GetPendingFriendsCountResponse()
    {
        // empty constructor
    }
}

/// <summary>
/// Most statistics are nullable, so an absent value stays null and is distinct from a real zero.
/// Only level, ranking, rating and userId are plain value types, and they read as 0 when never set.
/// </summary>
public class GetProfileResponse
{
    public long? avatarId;
    public int? botGamesForfeited;
    public int? botGamesPlayed;
    public int? botGamesWon;
    public long? currentDivisionId;
    public long? divisionIdTop;
    public List<FactionExperience> factionExperience;
    public long? favoriteFactionId;
    public long? favoriteHeroId;
    public int? friendCount;
    public int? friendlyGamesForfeited;
    public int? friendlyGamesPlayed;
    public int? friendlyGamesWon;
    public int level;
    public int? rankedGamesForfeited;
    public int? rankedGamesPlayed;
    public int? rankedGamesWon;
    public int ranking;
    public int rating;
    public int? topRanked;
    public long userId;
    public bool? emailValidated;
    public bool? hasInitialDeck;
    public GetProfileResponse()
    {
        // empty constructor
    }
}

public class GetValuesResponse
{
    /// <summary>
    /// Like every collection field in the document except Activity.chatTranscript, this dictionary
    /// has no initializer and is null until assigned.
    /// </summary>
    public Dictionary<string,string> keyValues;
    public GetValuesResponse()
    {
        // empty constructor
    }
}

public class SelectAvatarResponse
{
    public SelectAvatarResponse()
    {
        // empty constructor
    }
}

public class SetBlobResponse
{
    public SetBlobResponse()
    {
        // empty constructor
    }
}

public class SetValuesResponse
{
    public SetValuesResponse()
    {
        // empty constructor
    }
}

public class UpdateGoalResponse
{
    public Fulfillment fulfillment;
    public UpdateGoalResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.AnalyticsService
{

/// <summary>
/// eventTypeId is nullable and eventTypeName is a reference, so either may be left empty; nothing
/// in this type requires one of them to be set.
/// </summary>
public class SubmitEventRequest : CogMessage
{
    public long? dataLong1;
    public long? dataLong2;
    public long? dataLong3;
    public string dataString1;
    public string dataString2;
    public string dataString3;
    public string dataText;
    public long? eventTypeId;
    public string eventTypeName;
    public SubmitEventRequest()
    {
        // Assigns the route held in the field inherited from CogMessage. Because this happens in
        // the constructor, an instance built with new already carries its route before any field
        // is filled.
        service = "as/submit-event";
    }
}

public class SubmitEventResponse
{
    public SubmitEventResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.CardCraftingService
{

/// <summary>
/// Ingredient quantities sit on each RecipeIngredient and faction entries on each RecipeFaction,
/// whose levelRequired is nullable, so a faction entry may carry no level.
/// </summary>
public class Recipe
{
    public long contentId;
    public string description;
    public List<RecipeFaction> factions;
    public long id;
    public List<RecipeIngredient> ingredients;
    public string title;
    public Recipe()
    {
        // empty constructor
    }
}

public class RecipeFaction
{
    public long factionId;
    public int? levelRequired;
    public RecipeFaction()
    {
        // empty constructor
    }
}

public class RecipeIngredient
{
    public long contentId;
    public int quantity;
    public RecipeIngredient()
    {
        // empty constructor
    }
}
public class CraftRecipeRequest : CogMessage
{
    /// <summary>
    /// A plain long, so a request whose recipeId is never assigned reads as 0 rather than as
    /// missing.
    /// </summary>
    public long recipeId;
    public CraftRecipeRequest()
    {
        service = "ccs/craft-recipe";
    }
}

/// <summary>
/// Sources may be given as content ids, inventory ids or both, and both target ids are nullable;
/// this type does not check that any source or target is set.
/// </summary>
public class FuseCardRequest : CogMessage
{
    public List<long> sourceContentIds;
    public List<long> sourceInventoryIds;
    public long? targetContentId;
    public long? targetInventoryId;
    public FuseCardRequest()
    {
        service = "ccs/fuse-card";
    }
}

public class GetRecipesRequest : CogMessage
{
    /// <summary>
    /// Nullable, so the request can be built and sent with no contentId at all.
    /// </summary>
    public long? contentId;
    public GetRecipesRequest()
    {
        service = "ccs/get-recipes";
    }
}


public class CraftRecipeResponse
{
    public long contentId;
    public long inventoryId;
    public CraftRecipeResponse()
    {
        // empty constructor
    }
}

public class FuseCardResponse
{
    public int experience;
    public int level;
    public long targetInventoryId;
    public FuseCardResponse()
    {
        // empty constructor
    }
}

public class GetRecipesResponse
{
    public List<Recipe> recipes;
    public GetRecipesResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.CoreDataService
{

/// <summary>
/// contentId is nullable while name is a reference, so an entry may identify content by name alone;
/// revision is a plain int and defaults to 0.
/// </summary>
public class KeyAndRevision
{
    public long? contentId;
    public string name;
    public int revision;
    public KeyAndRevision()
    {
        // empty constructor
    }
}

public class TypeAndRevision
{
    public long contentTypeId;
    public int revision;
    public TypeAndRevision()
    {
        // empty constructor
    }
}

public class VersionedContent
{
    public string asset;
    public long contentId;
    public List<long> contentTypeIds;
    public string name;
    public int revision;
    public string versionId;
    public VersionedContent()
    {
        // empty constructor
    }
}
/// <summary>
/// Has exactly the same three fields as SyncCoreDataRequest and differs only in the route it sets;
/// their two responses likewise share one shape.
/// </summary>
public class GetCoreDataRequest : CogMessage
{
    public List<KeyAndRevision> keysAndRevisions;
    public List<TypeAndRevision> typesAndRevisions;
    public string versionId;
    public GetCoreDataRequest()
    {
        service = "cds/get";
    }
}

public class GetGoalsRequest : CogMessage
{
    public List<long> goalTypeIds;
    public GetGoalsRequest()
    {
        service = "cds/get-goals";
    }
}

/// <summary>
/// Carries nothing beyond the route set below.
/// </summary>
public class GetServerPropertiesRequest : CogMessage
{
    public GetServerPropertiesRequest()
    {
        service = "cds/get-server-properties";
    }
}

public class SyncCoreDataRequest : CogMessage
{
    public List<KeyAndRevision> keysAndRevisions;
    public List<TypeAndRevision> typesAndRevisions;
    public string versionId;
    public SyncCoreDataRequest()
    {
        service = "cds/sync";
    }
}


public class GetCoreDataResponse
{
    public List<VersionedContent> versionedContent;
    public GetCoreDataResponse()
    {
        // empty constructor
    }
}

public class GetGoalsResponse
{
    public List<Goal> goals;
    public GetGoalsResponse()
    {
        // empty constructor
    }
}

public class GetServerPropertiesResponse
{
    /// <summary>
    /// Values are strings only, so any numeric or boolean property has to be parsed by whoever
    /// reads it.
    /// </summary>
    public Dictionary<string,string> keyValuePairs;
    public GetServerPropertiesResponse()
    {
        // empty constructor
    }
}

public class SyncCoreDataResponse
{
    public List<VersionedContent> versionedContent;
    public SyncCoreDataResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.DeckService
{

/// <summary>
/// Has the same four fields as DeckCard in CogNetwork.GameService, but the two are distinct types,
/// so a value cannot be passed from one namespace to the other without copying its fields.
/// </summary>
public class DeckCard
{
    public int experience;
    public long inventoryId;
    public long itemId;
    public int level;
    public DeckCard()
    {
        // empty constructor
    }
}

/// <summary>
/// Adds revision and versionId to the DeckCard fields but does not derive from DeckCard, so it
/// cannot be used where a DeckCard is expected.
/// </summary>
public class DeckCardGame
{
    public int experience;
    public long inventoryId;
    public long itemId;
    public int level;
    public int revision;
    public string versionId;
    public DeckCardGame()
    {
        // empty constructor
    }
}

public class DeckListing
{
    public long deckId;
    public long heroId;
    public string name;
    public DeckListing()
    {
        // empty constructor
    }
}

public class InventoryItemInstance
{
    public long inventoryId;
    public long itemId;
    public InventoryItemInstance()
    {
        // empty constructor
    }
}
public class ChooseDeckRequest : CogMessage
{
    public long factionId;
    public ChooseDeckRequest()
    {
        service = "ds/choose-deck";
    }
}

public class GetDeckListRequest : CogMessage
{
    public GetDeckListRequest()
    {
        service = "ds/get-decks";
    }
}

public class GetDeckRequest : CogMessage
{
    public long deckId;
    public GetDeckRequest()
    {
        service = "ds/get-deck";
    }
}

public class GetHeroDeckRequest : CogMessage
{
    public long heroId;
    public GetHeroDeckRequest()
    {
        service = "ds/get-hero-deck";
    }
}

/// <summary>
/// inventoryIds and itemIds are separate lists; this type does not keep them the same length or
/// pair their entries. SaveHeroDeckRequest uses the same pair of lists and adds heroId.
/// </summary>
public class SaveDeckRequest : CogMessage
{
    public long deckId;
    public List<long> inventoryIds;
    public List<long> itemIds;
    public SaveDeckRequest()
    {
        service = "ds/save";
    }
}

public class SaveHeroDeckRequest : CogMessage
{
    public long deckId;
    public long heroId;
    public List<long> inventoryIds;
    public List<long> itemIds;
    public SaveHeroDeckRequest()
    {
        service = "ds/save-hero-deck";
    }
}


public class ChooseDeckResponse
{
    public long deckId;
    public ChooseDeckResponse()
    {
        // empty constructor
    }
}

public class GetDeckListResponse
{
    public List<DeckListing> decks;
    public GetDeckListResponse()
    {
        // empty constructor
    }
}

/// <summary>
/// Has the same fields as GetHeroDeckResponse below; only the class differs.
/// </summary>
public class GetDeckResponse
{
    public List<DeckCard> deckCards;
    public long deckId;
    public long heroId;
    public string name;
    public GetDeckResponse()
    {
        // empty constructor
    }
}

public class GetHeroDeckResponse
{
    public List<DeckCard> deckCards;
    public long deckId;
    public long heroId;
    public string name;
    public GetHeroDeckResponse()
    {
        // empty constructor
    }
}

public class SaveDeckResponse
{
    public List<DeckCard> deckCards;
    public SaveDeckResponse()
    {
        // empty constructor
    }
}

public class SaveHeroDeckResponse
{
    public List<DeckCard> deckCards;
    public SaveHeroDeckResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.GameService
{

public class Activity
{
    /// <summary>
    /// The only collection field here with an initializer, so a new Activity starts with an empty,
    /// non-null transcript that can be added to at once.
    /// </summary>
    public List<CogSerializableChatMessage> chatTranscript = new List<CogSerializableChatMessage>();
    public Activity()
    {
        // empty constructor
    }
}

public class Challenge
{
    public long? avatarId;
    public long dateCreated;
    public GameType gameType;
    public long id;
    public string opponent;
    public string opponentFacebookId;
    /// <summary>
    /// A plain bool, so a Challenge that never had it set reads as false.
    /// </summary>
    public bool creator;
    public Challenge()
    {
        // empty constructor
    }
}

/// <summary>
/// Shares its fields with the DeckService DeckCard but is a separate type; see the note there.
/// </summary>
public class DeckCard
{
    public int experience;
    public long inventoryId;
    public long itemId;
    public int level;
    public DeckCard()
    {
        // empty constructor
    }
}

/// <summary>
/// status is an int whose codes are not defined in this type. ranked, won and currentTurn default
/// to false, so a partly filled Game reads as unranked, not won and not the caller's turn.
/// </summary>
public class Game
{
    public long? avatarId;
    public long dateCreated;
    public long dateModified;
    public long? factionIdWinner;
    public long gameId;
    public GameType gameType;
    public Goal goal;
    public long? mapId;
    public string opponent;
    public string opponentFacebookId;
    public List<long> productIdsLoser;
    public int status;
    public int turns;
    public bool currentTurn;
    public bool ranked;
    public bool won;
    public Game()
    {
        // empty constructor
    }
}

public class Opponent
{
    public string facebookId;
    public long? heroId;
    public string name;
    public long? userId;
    public Opponent()
    {
        // empty constructor
    }
}

/// <summary>
/// rank and userId are plain values, while division, league and game counts are nullable and can be
/// null where the rest are set.
/// </summary>
public class Rank
{
    public long? divisionId;
    public int? divisionPoints;
    public long? favoriteFactionId;
    public long? leagueId;
    public int rank;
    public int? rankedGamesPlayed;
    public int? rankedGamesWon;
    public long userId;
    public string username;
    public Rank()
    {
        // empty constructor
    }
}
public class ChatNotification
{
    public long date;
    public string fromName;
    public long fromUserId;
    /// <summary>
    /// Nullable, so a chat notification may carry no game at all.
    /// </summary>
    public long? gameId;
    public string message;
    public ChatNotification()
    {
        // empty constructor
    }
}

public class EndTurnNotification
{
    public long gameId;
    public int ordinal;
    public EndTurnNotification()
    {
        // empty constructor
    }
}

public class ForfeitNotification
{
    public long gameId;
    public long userId;
    public ForfeitNotification()
    {
        // empty constructor
    }
}

public class GameUpdateNotification
{
    public long gameId;
    /// <summary>
    /// A list of strings, the same shape as SubmitUpdateRequest.lastActivity, whereas
    /// GetGameResponse.lastActivity is a single string.
    /// </summary>
    public List<string> lastActivity;
    public GameUpdateNotification()
    {
        // empty constructor
    }
}
public class AcknowledgeGameRequest : CogMessage
{
    public string clientVersion;
    public long gameId;
    public List<long> productIds;
    public AcknowledgeGameRequest()
    {
        service = "gs/acknowledge-game";
    }
}

public class CheckGameRequest : CogMessage
{
    /// <summary>
    /// A nullable bool, so it has three states: true, false, or left unset.
    /// </summary>
    public bool? forfeitIfExpired;
    public long gameId;
    public CheckGameRequest()
    {
        service = "gs/check-game";
    }
}

/// <summary>
/// Has the same six fields as EndGameRequest and differs only in its route.
/// </summary>
public class EndBotGameRequest : CogMessage
{
    public string gameDelta;
    public long gameId;
    public string gameState;
    public List<long> productIdsLoser;
    public List<long> productIdsWinner;
    public long? winnerId;
    public EndBotGameRequest()
    {
        service = "gs/end-bot-game";
    }
}

public class EndGameRequest : CogMessage
{
    public string gameDelta;
    public long gameId;
    public string gameState;
    public List<long> productIdsLoser;
    public List<long> productIdsWinner;
    public long? winnerId;
    public EndGameRequest()
    {
        service = "gs/end-game";
    }
}

public class ForfeitGameRequest : CogMessage
{
    public long gameId;
    public ForfeitGameRequest()
    {
        service = "gs/forfeit-game";
    }
}

public class GameListRequest : CogMessage
{
    public string clientVersion;
    /// <summary>
    /// limit and open are plain values, so an unfilled request carries 0 and false for them.
    /// </summary>
    public int limit;
    public bool open;
    public GameListRequest()
    {
        service = "gs/game-list";
    }
}

public class GetGameRequest : CogMessage
{
    public string clientVersion;
    public long gameId;
    public int ordinal;
    public GetGameRequest()
    {
        service = "gs/get-game";
    }
}

public class GetRankingsRequest : CogMessage
{
    /// <summary>
    /// page is a plain int and defaults to 0, while divisionId and resultsPerPage are nullable and
    /// can be left out.
    /// </summary>
    public long? divisionId;
    public int page;
    public int? resultsPerPage;
    public GetRankingsRequest()
    {
        service = "gs/get-rankings";
    }
}

public class ProcessForfeitWarningsRequest : CogMessage
{
    public ProcessForfeitWarningsRequest()
    {
        service = "gs/process-forfeit-warnings";
    }
}

/// <summary>
/// Has the same five fields as SubmitTurnRequest and differs only in its route.
/// </summary>
public class SubmitBotTurnRequest : CogMessage
{
    public string clientVersion;
    public string gameDelta;
    public long gameId;
    public string gameState;
    public List<long> productIds;
    public SubmitBotTurnRequest()
    {
        service = "gs/submit-bot-turn";
    }
}

public class SubmitChatRequest : CogMessage
{
    public long gameId;
    public string message;
    public SubmitChatRequest()
    {
        service = "gs/submit-chat";
    }
}

public class SubmitTurnRequest : CogMessage
{
    public string clientVersion;
    public string gameDelta;
    public long gameId;
    public string gameState;
    public List<long> productIds;
    public SubmitTurnRequest()
    {
        service = "gs/submit-turn";
    }
}

public class SubmitUpdateRequest : CogMessage
{
    public long gameId;
    public List<string> lastActivity;
    public SubmitUpdateRequest()
    {
        service = "gs/submit-update";
    }
}


public class AcknowledgeGameResponse
{
    public List<Fulfillment> fulfillments;
    public AcknowledgeGameResponse()
    {
        // empty constructor
    }
}

public class CheckGameResponse
{
    public long dateLastTurn;
    public int? durationToExpire;
    public long gameId;
    public GameType gameType;
    /// <summary>
    /// rated is an int, not a bool, and durationToExpire is nullable, so there may be no expiry
    /// figure in a reply.
    /// </summary>
    public int rated;
    public int status;
    public long? userIdCurrent;
    public CheckGameResponse()
    {
        // empty constructor
    }
}

public class EndBotGameResponse
{
    public List<Fulfillment> fulfillments;
    public EndBotGameResponse()
    {
        // empty constructor
    }
}

public class EndGameResponse
{
    public List<Fulfillment> fulfillments;
    public EndGameResponse()
    {
        // empty constructor
    }
}

public class ForfeitGameResponse
{
    public ForfeitGameResponse()
    {
        // empty constructor
    }
}

public class GameListResponse
{
    public List<Challenge> challenges;
    public List<Game> games;
    public GameListResponse()
    {
        // empty constructor
    }
}

public class GetGameResponse
{
    /// <summary>
    /// A string, not the Activity class above; turning it into an Activity is not done by this
    /// type.
    /// </summary>
    public string activity;
    public long deckId;
    public long? factionIdWinner;
    public string gameDelta;
    public long gameId;
    public string gameState;
    public GameType gameType;
    public Goal goal;
    public string lastActivity;
    public string map;
    public long? mapId;
    public Opponent opponent;
    public int ordinal;
    public List<long> productIdsLoser;
    public int status;
    public long? userIdWinner;
    public bool currentTurn;
    public GetGameResponse()
    {
        // empty constructor
    }
}

public class GetRankingsResponse
{
    /// <summary>
    /// count is held apart from rankings and is not derived from the list length.
    /// </summary>
    public long count;
    public List<Rank> rankings;
    public GetRankingsResponse()
    {
        // empty constructor
    }
}

public class ProcessForfeitWarningsResponse
{
    public ProcessForfeitWarningsResponse()
    {
        // empty constructor
    }
}

public class SubmitBotTurnResponse
{
    public List<Fulfillment> fulfillments;
    public SubmitBotTurnResponse()
    {
        // empty constructor
    }
}

public class SubmitChatResponse
{
    public long date;
    public SubmitChatResponse()
    {
        // empty constructor
    }
}

public class SubmitTurnResponse
{
    public List<Fulfillment> fulfillments;
    public SubmitTurnResponse()
    {
        // empty constructor
    }
}

public class SubmitUpdateResponse
{
    public SubmitUpdateResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.InventoryService
{

public class ChecklistItem
{
    public Content content;
    public long count;
    public long maxLevel;
    /// <summary>
    /// A nullable bool, so a checklist entry can leave this unset instead of reporting false.
    /// </summary>
    public bool? newItem;
    public ChecklistItem()
    {
        // empty constructor
    }
}

public class Content
{
    public long contentId;
    public List<long> contentTypeIds;
    public List<long> factionIds;
    public string name;
    public long? rarityId;
    public Content()
    {
        // empty constructor
    }
}

public class InventoryItem
{
    public List<long> deckIds;
    public int experience;
    public long inventoryId;
    public int level;
    public InventoryItem()
    {
        // empty constructor
    }
}

public class Item
{
    public long id;
    public Item()
    {
        // empty constructor
    }
}

/// <summary>
/// Holds one itemId's stock as InventoryItem entries in leveledItems plus a separate nullable
/// unleveledAmount; this type does not combine them into a total.
/// </summary>
public class ItemInventory
{
    public long itemId;
    public List<InventoryItem> leveledItems;
    public long? unleveledAmount;
    public ItemInventory()
    {
        // empty constructor
    }
}
/// <summary>
/// Offers both a single nullable id and a list for content types and for factions; nothing in this
/// type says which wins if both are set.
/// </summary>
public class GetChecklistRequest : CogMessage
{
    public long? contentTypeId;
    public List<long> contentTypeIds;
    public long? factionId;
    public List<long> factionIds;
    public long? setId;
    public GetChecklistRequest()
    {
        service = "is/get-checklist";
    }
}

public class GetInventoryRequest : CogMessage
{
    public long? factionId;
    public int page;
    /// <summary>
    /// type and types repeat the single-or-list pattern of GetChecklistRequest, and page is a plain
    /// int that defaults to 0.
    /// </summary>
    public long? type;
    public List<long> types;
    public GetInventoryRequest()
    {
        service = "is/get";
    }
}


public class GetChecklistResponse
{
    public List<ChecklistItem> checklist;
    public GetChecklistResponse()
    {
        // empty constructor
    }
}

public class GetInventoryResponse
{
    public List<ItemInventory> inventory;
    public GetInventoryResponse()
    {
        // empty constructor
    }
}
}

namespace CogNetwork.MatchmakingService
{

/// <summary>
/// Not derived from CogMessage and sets no route, so it cannot be sent the way the request classes
/// are; the notification classes below are built the same way.
/// </summary>
public class MatchmakerCheckMessage
{
    public int count;
    public long gameTypeId;
    public MatchmakerCheckMessage()
    {
        // empty constructor
    }
}

public class ChallengeAcceptedNotification
{
    public long gameId;
    public long gameQueueId;
    public long opponentId;
    public ChallengeAcceptedNotification()
    {
        // empty constructor
    }
}

public class ChallengeReceivedNotification
{
    public long gameQueueId;
    public long opponentId;
    public ChallengeReceivedNotification()
    {
        // empty constructor
    }
}

public class ChallengeRejectedNotification
{
    public long gameQueueId;
    public long opponentId;
    public ChallengeRejectedNotification()
    {
        // empty constructor
    }
}

public class MatchFoundNotification
{
    public long gameId;
    public long gameTypeId;
    public bool currentTurn;
    public MatchFoundNotification()
    {
        // empty constructor
    }
}
public class AcknowledgeChallengeRequest : CogMessage
{
    public string clientVersion;
    /// <summary>
    /// Nullable, so a challenge can be acknowledged without naming a deck; gameQueueId is a plain
    /// long and defaults to 0.
    /// </summary>
    public long? deckId;
    public long gameQueueId;
    public AcknowledgeChallengeRequest()
    {
        service = "mms/acknowledge-challenge";
    }
}

public class CheckMatchmakerRequest : CogMessage
{
    public CheckMatchmakerRequest()
    {
        service = "mms/check-matchmaker";
    }
}

/// <summary>
/// deckId is a plain long, while both campaign ids are nullable, so a bot game request can carry no
/// campaign level.
/// </summary>
public class CreateBotGameRequest : CogMessage
{
    public long? campaignLevelContentId;
    public long? campaignLevelId;
    public long deckId;
    public string gameState;
    public CreateBotGameRequest()
    {
        service = "mms/create-bot-game";
    }
}
}
