/*
 * Gathers the game's shared constants in one class: string keys for named events and
 * notifications, resource folder and file paths, preference keys, scene and music names, and
 * numeric depth, timing, cost and limit values. It also nests the enums and small serializable
 * data types that describe cards, units, projectiles and game modes. Apart from the Point2d
 * constructor and the two static field initializers, nothing here runs code. FactionNames is the
 * only instance member, so reading it needs an instance created with new CogConstants(). Every
 * other member is a const, a static field or a nested type and is read straight off the class.
 */
using System.ComponentModel;
using UnityEngine;

public class CogConstants
{
	/// <summary>
	/// A const value is copied into each place that uses it at compile time. Code in another
	/// assembly built against an older value keeps that value until it is rebuilt.
	/// </summary>
	public const string BUILD_VERSION = "1.0.10";

    // externalized constants
    public const string WEBSITE_URL = "http://www.cardgame.example/";

    /// <summary>
    /// This is an instance field, unlike everything else in the class. Its three names are in the
    /// same order as the first three Faction members, so FactionNames[(int)Faction.Embercult] is
    /// FactionNames[1], which is "Embercult". Faction.None is 3, which is outside this
    /// three-element array and would throw IndexOutOfRangeException.
    /// </summary>
    public string[] FactionNames = { "Briarwood", "Embercult", "Stonehold" };

    /// <summary>
    /// Unlike the const keys below, this is a static field, so it can be reassigned at runtime. For
    /// the same reason it cannot be used as a switch case label or an attribute argument.
    /// </summary>
    public static string SOUND_BUTTON_PRESSED = "cogSoundButtonPressed";

    /// <summary>
    /// From here down, string comparison sees each key's value, not its identifier. Several values
    /// differ from their names, so use the constant rather than a literal built from the name.
    /// Because they are const, these keys can appear in switch case labels.
    /// </summary>
    public const string SET_VALUE                               = "cogSetValue";
    public const string GET_VALUE                               = "cogGetValue";
    public const string FACTION_CHOSEN                          = "cogFactionChosen";
    public const string ACCOUNT_CREATED                         = "cogAccountCreated";
    public const string BALANCES_RETRIEVED                      = "cogBalancesRetrieved";
    public const string PRODUCTS_RETRIEVED                      = "cogProductsRetrieved";
    public const string PRODUCT_DETAILS_RETRIEVED               = "cogProductDetailsRetrieved";
    public const string PURCHASE_PRODUCTS_COMPLETED             = "cogPurchaseProductsCompleted";
    public const string GAMES_LIST_RETRIEVED                    = "cogGamesListRetrieved";
    public const string CARDS_LIST_RETRIEVED                    = "cogCardsListRetrieved";
    public const string GAME_RETRIEVED                          = "cogGameRetrieved";
    public const string ENTERED_MATCHMAKING_QUEUE               = "cogEnteredMatchmakingQueue";
    public const string TURN_SUBMITTED                          = "cogTurnSubmitted";
    public const string GAME_ENDED                              = "cogGameEnded";
    public const string GAME_FORFEITED                          = "cogGameForfeited";
    public const string RECIPES_RETRIEVED                       = "cogRecipesRetrieved";
    public const string CRAFTING_COMPLETE                       = "cogCraftingComplete";
    public const string CARD_FUSION_COMPLETE                    = "cogCardFusionComplete";
    public const string FRIENDS_LIST_RETRIEVED                  = "cogFriendsListRetrieved";
    public const string PENDING_FRIENDS_COUNT_RETRIEVED         = "cogPendingFriendsCountRetrieved";
    public const string PROFILE_RETRIEVED                       = "cogProfileRetrieved";
    public const string RANKINGS_RETRIEVED                      = "cogRankingsRetrieved";
    public const string FRIEND_CHALLENGED                       = "cogFriendChallenged";
    public const string CHALLENGE_ACCEPTED                      = "cogChallengeAccepted";
    public const string CHALLENGE_RESCINDED                     = "cogChallengeRescinded";
    public const string MATCHMAKER_CHECKED                      = "cogMatchmakerChecked";
    public const string LEFT_MATCHMAKER                         = "cogLeftMatchmaker";
    public const string ON_FORFEIT                              = "cogOnForfeit";
    public const string SKIRMISH_MATCH_FOUND                    = "cogSkirmishMatchFound";
    public const string GAME_CHECKED                            = "cogGameChecked";
    public const string CHAT_SUBMITTED                          = "cogChatSubmitted";
    public const string CHECKLIST_UPDATED                       = "cogChecklistUpdated";
    public const string CHECKLIST_CONTENT_UPDATED               = "cogChecklistContentUpdated";
    public const string CHECKLIST_COMPLETE                      = "cogChecklistComplete";
    public const string SELECTING_AVATAR                        = "cogSelectingAvatar"; 
    public const string AVATAR_SELECTED                         = "cogAvatarSelected";
    public const string CONTENT_FETCHED                         = "cogContentFetched";
    public const string REQUIRED_DATA_LOADED                    = "cogRequiredDataLoaded";
    public const string VIEW_FRIEND_REQUEST                     = "cogViewFriendRequest";
    public const string VIEW_RANKING_REQUEST                    = "cogViewRankingRequest";
    public const string LOADING_MAP                             = "cogLoadingMap";
    public const string CHAT_AUTHENTICATED                      = "cogChatAuthenticated";
    public const string RECEIVED_CHAT_MESSAGE                   = "cogReceivedChatMessage";
    public const string RECEIVED_DIRECT_MESSAGE                 = "cogReceivedDirectMessage";
    public const string ROOM_LIST_RETRIEVED                     = "cogRoomListRetrieved";
    public const string JOINED_CHAT_ROOM                        = "cogJoinedChatRoom";
    public const string PARTED_CHAT_ROOM                        = "cogPartedChatRoom";
    public const string USER_JOINED_ROOM                        = "cogUserJoinedRoom";
    public const string USER_PARTED_ROOM                        = "cogUserPartedRoom";
    public const string CHAT_ERROR                              = "cogChatError";
    public const string ROOM_USER_LIST_RETRIEVED                = "cogRoomUserListRetrieved";
    public const string LOBBY_CHAT_CLOSED                       = "cogLobbyChatClosed";

    // GameController
    public const string GAME_OVER                               = "cogGameOver";
    public const string NEW_GAME_REQUESTED                      = "cogNewGameRequested"; 
    public const string NEW_TURN_STARTED                        = "cogNewTurnStarted";
    public const string ACTIVE_PLAYER_CHANGED                   = "cogActivePlayerChanged";
    public const string TURN_ENDED                              = "cogTurnEnded";
    public const string DRAW_PHASE_STARTED                      = "cogDrawPhaseStarted";
    public const string AFTER_INITIAL_DRAW_PHASE                = "cogAfterInitialDrawPhase";
    public const string BEFORE_MINE_PHASE_STARTED               = "cogBeforeMinePhaseStarted";
    public const string MINE_PHASE_STARTED                      = "cogMinePhaseStarted";
    /// <summary>
    /// The identifier is spelled ASSUALT, but the value is "cogAssaultStarted". ASSUALT_PHASE_RESET
    /// below has the same split, with the value "cogAssaultReset".
    /// </summary>
    public const string ASSUALT_PHASE_STARTED                   = "cogAssaultStarted";
    public const string HERO_RESOURCES_PHASE_STARTED            = "cogHeroResourcesPhaseStarted";
    public const string HERO_RESOURCES_COLLECTED                = "cogHeroResourcesCollected";
    public const string HERO_TRANSCEND                          = "cogHeroTranscend";
    public const string HERO_TRANSCENDED                        = "cogHeroTranscended";
    public const string BOT_TURN_BEGIN                          = "cogBotTurnBegin";
    public const string PHASE_SKIPPED                           = "cogPhaseSkipped";
    public const string PHASE_INFO_UPDATED                      = "cogPhaseInfoUpdated";
    public const string ASSUALT_PHASE_RESET                     = "cogAssaultReset";
    public const string RETRY_MODE_STARTED                      = "cogRetryModeStarted";
    public const string AFTER_RETRY_SYNC                        = "cogAfterRetry";
    public const string PLAYBACK_READY                          = "cogPlaybackReady";
    public const string NEXT_BUTTON_PRESSED                     = "cogNextButtonPressed";
    /// <summary>
    /// The value is "cogReButtonPressed", not a string that matches the identifier.
    /// </summary>
    public const string RESET_BUTTON_PRESSED                    = "cogReButtonPressed";

    // Unit
    public const string UNIT_PERFORMED_ACTION                   = "cogUnitPerformAction";
    public const string UNIT_SPAWNED                            = "cogUnitSpawned";
    public const string UNIT_ENTERING_PLAY                      = "cogUnitEnteringPlay";
    public const string UNIT_LEFT_LOCATION                      = "cogUnitLeftLocation";
    public const string UNIT_ENTERED_LOCATION                   = "cogUnitEnteredLocation";
    public const string UNIT_LEAVING_PLAY                       = "cogUnitLeavingPlay";
    public const string ENEMY_UNIT_DONE_MOVING                  = "cogEnemyUnitDoneMoving";
    public const string UNIT_ACTIONS_RESET                      = "cogUnitActionsReset";
    public const string ENABLE_UNITS                            = "cogEnableUnits";
    public const string DESELECT_AND_DISABLE_UNITS              = "cogDeselectAndDisableUnits";
    public const string UNIT_CHANGED_CONTROL                    = "cogUnitChangedControl";
    public const string UNIT_SELECTED                           = "cogUnitSelected";
    public const string BEFORE_UNIT_MOVE                        = "cogBeforeUnitMove";
    public const string BEFORE_UNIT_SELECTED                    = "cogBeforeUnitSelected";
    public const string UNIT_STOPPED_CHARGING                   = "cogUnitStoppedCharging";
    public const string UNIT_FINISHED_MOVE                      = "cogUnitFinishedMove";
    public const string ACTIVATED_ABILITY_SETUP                 = "cogActivatedAbilitySetup";
    public const string ACTIVATED_ABILITY_USED                  = "cogActivatedAbilityUsed"; // used and cooldown activated
    public const string ABILITY_CANCELED                        = "cogAbilityCanceled";

    // AbilityTargeter
    public const string SINGLE_TARGET_SELECTED                  = "cogSingleTargetSelected";
    public const string AOE_TARGET_PRESELECTED                  = "cogAoeTargetPreSelected";
    public const string AOE_TARGET_SELECTED                     = "cogAoeTargetSelected";
    public const string DECK_TARGET_SELECTED                    = "cogDeckTargetSelected";
    public const string GLOBAL_TARGET_SELECTED                  = "cogGlobalTargetSelected";
    public const string ABILITY_SETUP_FINISHED                  = "cogAbilitySetupFinished";

    public const string ABILITY_GRANTED                         = "cogAbilityGranted";
    public const string ABILITY_USED                            = "cogAbilityUsed";

    // ability affectors
    public const string UNIT_ENTERED_AURA                       = "cogUnitEnteredAura";
    public const string UNIT_CONDITION_REMOVED                  = "cogUnitConditionRemoved";
    public const string UNIT_CONDITION_APPLIED                  = "cogUnitConditionApplied";
    public const string ABILITY_LEFT_PLAY                       = "cogAbilityLeftPlay";
    public const string SECONDARY_TARGETER_BUILT                = "cogSecondaryTargeterBuilt";
    public const string DISABLE_ABILITY_CANCELLATION            = "cogDisableAbilityCancellation";
    public const string ENABLE_ABILITY_CANCELLATION             = "cogEnableAbilityCancellation";
    public const string UNIT_SUMMONED                           = "cogUnitSummoned"; 

    // combat
    public const string BEFORE_ATTACK                           = "cogBeforeAttack";
    public const string AFTER_UNIT_GIVE_ATTACK                  = "cogAfterUnitGiveAttack";
    public const string AFTER_UNIT_RECEIVE_ATTACK               = "cogAfterUnitReceiveAttack";
    public const string AFTER_UNIT_RECEIVE_DAMAGE               = "cogAfterUnitReceiveDamage";
    public const string BEFORE_DAMAGE                           = "cogBeforeDamage";
    public const string UNIT_DESTROYED                          = "cogUnitDestroyed";
    public const string BEFORE_SPELL_DAMAGE                     = "cogBeforeSpellDamage";
    public const string SPELL_CAST                              = "cogSpellCast";
    public const string BEFORE_ATTACK_TILES_BUILT               = "cogBeforeAttackTilesBuilt";
    public const string ATTACK_TILES_MODIFIED                   = "cogAttackTilesModified";
    public const string UNIT_DEFENDING_ATTACK                   = "cogUnitDefendingAttack";
    public const string AFTER_UNIT_DOES_DAMAGE                  = "cogAfterUnitDoesDamage";

    // enhancement logic
    public const string ENHANCEMENT_EQUIPPED                    = "cogEnhancementEquipped";

    // targeting
    public const string BEFORE_TARGET_SELECTED                  = "cogBeforeTargetSelected";

    // cards
    public const string CARD_VIEWED                             = "cogCardViewed";
    public const string UNIT_REMOVED_FROM_PLAY                  = "cogUnitRemovedFromPlay";

	 // Overlay/Tutorials
	public const string TUTORIAL_ACKNOWLEDGED = "cogTutorialAcknowledged";
	public const string RECIPE_PROMPTS_SHOWN = "cogRecipePromptsShown";

	// Sound
	public const float DEFAULT_EFFECT_VOLUME = 1f;

    // Mines
    public const string MINE_BUILT                              = "cogMineBuilt";
    public const string MINE_BECOMES_DAMAGED                    = "cogMineBecomesDamaged";
    public const string MINE_DESTROYED                          = "cogMineDestroyed";
    public const string MINE_UPGRADED                           = "cogMineUpgraded";
    public const string MINE_CONSTRUCTION_STARTED               = "cogMineConstructionStarted";

	// Ability Card selected
	public const string CARD_SELECTED							= "cogCardSelected";
	public const string BEGIN_UNIT_DRAG							= "cogBeginUnitDrag";

	// Ability Card used
	public const string CARD_USED								= "cogCardUsed";

    // events
    public const string CARD_CREATED                            = "cogCardCreated";
    public const string CARD_DRAWN                              = "cogCardDrawn";
    public const string CARD_DISCARDED                          = "cogDiscardDeckRequest";
    /// <summary>
    /// Unlike the keys around it, this value has no "cog" prefix, so a search for that prefix will
    /// not find it.
    /// </summary>
    public const string SHOW_HAND_TAB                           = "ShowHandTab";
    public const string SAVE_DECK_REQUEST                       = "cogSaveDeckRequest";
    public const string DISCARD_DECK_REQUEST                    = "cogDiscardDeckRequest";
    public const string CANCEL_DECK_CHANGES                     = "cogCancelDeckChanges"; 
    public const string DECK_SAVED                              = "cogDeckSaved";
    public const string DRAG_AREA_REFRESHED                     = "cogDragAreaRefreshed";
    public const string CARD_UPGRADE_COMPLETE                   = "cogCardUpgradeComplete"; 

    // filters
    public const string RESOURCE_FILTER_SELECTED                = "cogResourceFilterSelected";

    // preferences
    public const string PREF_SOUND_EFFECTS_ENABLED              = "cogSoundEffectsEnabled"; 
    /// <summary>
    /// Preference key names. Changing one of these strings changes which stored entry it matches,
    /// so anything saved under the old string is no longer found through the constant.
    /// </summary>
    public const string PREF_MUSIC_ENABLED                      = "cogMusicEnabled";
    public const string PREF_USERNAME                           = "cogUsername";
    public const string PREF_PASSWORD                           = "cogPassword";
    public const string PREF_EMAIL                              = "cogEmail";

    public const string PROFILE_UPDATED                         = "cogProfileUpdated";

    // global events
    public const string USER_LOGGED_OUT                         = "cogUserLoggedOut";
    public const string USER_LOGGED_IN                          = "cogUserLoggedIn";
    public const string USER_AUTHENTICATING                     = "cogUserAuthenticating";

    // paths data
    public const string CARD_DATA_EXTENSION                     = "asset";

    /// <summary>
    /// These data folders end in a slash, so a name can be appended directly. For example,
    /// HERO_DATA_PATH + name gives "Data/Heroes/" followed by that name.
    /// </summary>
    public const string SCENARIO_DATA_PATH                      = "Scenarios/"; 
    public const string MISSION_DATA_PATH                       = "Missions/";
    public const string SOLDIER_DATA_PATH                       = "Data/Soldiers/";
    public const string TOTEM_DATA_PATH                         = "Data/Totems/";
    public const string HERO_DATA_PATH                          = "Data/Heroes/";
    public const string SHRINE_DATA_PATH                        = "Data/Shrines/";
    public const string UNIT_ANIMATION_DATA_PATH                = "Data/UnitAnimations/";
    public const string ABILITY_DATA_PATH                       = "Data/Abilities/";
    public const string SPELL_DATA_PATH                         = "Data/Spells/";
    public const string ENHANCEMENT_DATA_PATH                   = "Data/Enhancements/";
    public const string COMPONENT_DATA_PATH                     = "Data/Components/";
    public const string DECK_DATA_PATH                          = "Data/Deck/";

    //  paths unity instantiable prefabs
    public const string UNIT_PREFAB_PATH                        = "Units/Prefabs/";
    /// <summary>
    /// The totem and shrine prefab folders sit inside UNIT_PREFAB_PATH. Changing that base string
    /// does not move them, because each one spells out its full path.
    /// </summary>
    public const string TOTEMS_PREFAB_PATH                      = "Units/Prefabs/totems/";
    public const string SHRINES_PREFAB_PATH                     = "Units/Prefabs/shrines/";
    public const string HERO_PREFAB_PATH                        = "Heroes/Prefabs/";
    public const string ABILIY_PREFAB_PATH                      = "GameLogic/Abilities/";
    public const string SPELL_PREFAB_PATH                       = "GameLogic/Spells/";
    public const string ENHANCEMENT_PREFAB_PATH                 = "GameLogic/Enhancements/";
    public const string CONDITION_PREFAB_PATH                   = "GameLogic/Conditions/";
    public const string PLAYER_CONDITION_PREFAB_PATH            = "GameLogic/PlayerConditions/";
    public const string PREFAB_GUI_PATH                         = "Gui/";
    public const string PREFAB_UNIT_INTERACTION_PATH            = "UnitInteractionTiles/";
    public const string PREFAB_MENUS_PATH                       = "Menus/";

    // paths other resources
    public const string CARD_LEVEL_DATA_PATH                    = "Data/CardLevels/level_";
    public const string UNIT_ICONS_PATH                         = "deck_icons/unit_deck_icons/";
    public const string UNIT_ICONS_LARGE_PATH                   = "deck_icons_large/unit_deck_icons/";
    public const string SPELL_ICONS_PATH                        = "spell_deck_icons/";
    public const string TOTEM_ICONS_PATH                        = "deck_icons/totem_deck_icons/";
    public const string TOTEM_ICONS_LARGE_PATH                  = "deck_icons_large/totem_deck_icons/";
    public const string ENHANCEMENT_ICONS_PATH                  = "enhancement_deck_icons/";
    public const string DEFAULT_UNIT_ICON                       = "deck_icons/unit_deck_icons/placeholder";
    public const string DEFAULT_SPELL_ICON                      = "deck_icons/spell_deck_icons/default";
    /// <summary>
    /// This holds the same string as DEFAULT_SPELL_ICON. Editing one of them does not change the
    /// other.
    /// </summary>
    public const string DEFAULT_ENHANCEMENT_ICON                = "deck_icons/spell_deck_icons/default";
    public const string DEFAULT_TOTEM_ICON                      = "deck_icons/totem_deck_icons/default";
    public const string COMPONENT_ICONS_PATH                    = "component_deck_icons";
    public const string DECK_ICON_PATH                          = "deck_icons/";
    public const string DECK_ICON_PATH_LARGE					= "deck_icons_large/";
    public const string SCROLL_ICON_PATH                        = "deck_icons_large/scroll_deck_icons/";
    public const string DEFAULT_SCROLL_PATH                     = "deck_icons_large/scroll_deck_icons/none";
    public const string DEFAULT_SPELL_ICON_LARGE                = "deck_icons_large/spell_deck_icons/none/upgrade_mine";
    public const string HERO_ART_PATH                           = "hero_art/";
    /// <summary>
    /// A const concatenation is folded at compile time, giving
    /// "hero_art/stonehold/daggan_hammerhold". Changing HERO_ART_PATH changes both this value and
    /// HERO_ART_PATH itself.
    /// </summary>
    public const string DEFAULT_HERO_ART                        = HERO_ART_PATH + "stonehold/daggan_hammerhold";

    public const string TUTORIAL_DATA_PATH                      = "Data/Tutorials/";
    /// <summary>
    /// This folds to "Data/Tutorials/TutorialRegistry", so it follows any change to
    /// TUTORIAL_DATA_PATH.
    /// </summary>
    public const string TUTORIAL_REGISTRY                       = TUTORIAL_DATA_PATH + "TutorialRegistry";
    public const string TUTORIAL_SCENARIO_PATH                  = "Scenarios/TutorialScenarios/";
    public const string AI_SCENARIO_PATH                        = "Scenarios/AI/";


    // campaign
    public const string CAMPAIGN_FOLDER                         = "Data/Campaigns/";

    /// <summary>
    /// These effect paths share the "Effects/" root with the Description strings on DamageHitEffect
    /// at the end of this class.
    /// </summary>
    public const string CARD_RARE_UNWRAP                        = "Effects/Card_Rare";
    public const string CARD_PROMOTED_UNWRAP                    = "Effects/Card_Rarity_Upgraded";
    public const string CARD_EFFECT_FUSED                       = "Effects/Card_Fused";
    public const string CARD_EFFECT_LEVEL                       = "Effects/Card_Level_Up";
    public const string CARD_EFFECT_EXP                         = "Effects/Card_Exp_Gained";
    /// <summary>
    /// A float value kept alongside the card effect paths. Its unit is not set here.
    /// </summary>
    public const float  CARD_UNWRAP_DELAY                       = 1.2f;

    // unwrap cards
    public const string UNWRAP_ALL_CARDS_REQUEST                = "cogUnwrapAllCardsRequest";
    public const string CARD_UNWRAPPED                          = "cogCardUnwrapped";

    // unwrap cards
    public const string CARD_LIST_ENTRY_SELECTED                = "cogCardListEntrySelected";

    // store - android - in app purchase listening
    public const string PURCHASE_COMPLETED                      = "cogPurchaseCompleted";
    public const string PURCHASE_WEBSITE_OPENED                 = "cogPurchaseWebsiteOpened";

    // Game Screen Events
    public const string REFRESH_CURRENT_GAMES                   = "cogRefreshCurrentGames";
    public const string LOAD_TUTORIAL_LISTINGS                  = "cogLoadTutorialListings";
    public const string LOAD_CAMPAIGN_LISTINGS                  = "cogLoadCampaignListings"; 

    // Game
    public const string GAME_OBJECT_DESTROYED                   = "cogGameObjectDestroyed";

    // Map
    public const string EMPTY_NODE_TOUCHED                      = "cogEmptyNodeTouched";
    public const string ANY_NODE_TOUCHED                        = "cogAnyNodeTouched";
    /// <summary>
    /// The four depth values ascend: below ground -40, on ground 1, tile objects 2, units 10. Units
    /// therefore sit 8 above tile objects, and ground layers sit 41 above the below-ground layer.
    /// Inserting a new layer means choosing a value that keeps this order.
    /// </summary>
    public const float  DEPTH_BELOW_GROUND                      = -40.0f;
    public const float  DEPTH_ON_GROUND                         =  01.0f;
    public const float  DEPTH_TILE_OBJECTS                      =  02.0f;
    public const float  DEPTH_UNIT_OBJECTS                      =  10.0f;

    // GUI
    public const string ZOOM_3D_CAMERA_BUTTON_PRESSED           = "cogZoom3dCameraButtonPressed";
    public const string SCREEN_RESIZED                          = "cogScreenResized";

    /// <summary>
    /// Filter-type keys whose values follow the same "cogFilterType" pattern. Unlike the Race or
    /// CardType enums, they are plain strings.
    /// </summary>
    public const string SOLDIERS                                = "cogFilterTypeSoldiers";
    public const string SPELLS                                  = "cogFilterTypeSpells";
    public const string ENHANCEMENTS                            = "cogFilterTypeEnhancements";
    public const string TOTEMS                                  = "cogFilterTypeTotems";

    // Card Drag
    public const string DRAG_OBJECT_SELECTED                    = "cogDragObjectSelected";
    public const string DRAG_AND_DROP_START                     = "cogDragAndDropStart";

    // network protocol
    public const string NETWORK_NOTIFY_DECK_RECEIVED            = "cogNetworkNotifyDeckReceived";
    public const string NETWORK_NOTIFY_DECKS_RECEIVED           = "cogNetworkNotifyDecksReceived";
    public const string NETWORK_NOTIFY_CONTENT_RECEIVED         = "cogNetworkNotifyContentReceived";
    public const string NETWORK_NOTIFY_CONTENT_REQUEST_FAILED   = "cogNetworkNotifyContentRequestFailed";

    public const string DECKMANAGER_DECKS_AVAILABLE             = "cogDeckManagerDecksAvailable";
    public const string DECKMANAGER_DECKS_RETRIEVAL_FAILED      = "cogDeckManagerDecksRetrievalFailed";
    public const string DECKMANAGER_DECK_AVAILABLE              = "cogDeckManagerDeckAvailable";
    public const string DECKMANAGER_STARTER_DECKS_AVAILABLE     = "cogDeckManagerStarterDecksAvailable";
    public const string DECKMANAGER_STARTER_DECK_AVAILABLE      = "cogDeckManagerStarterDeckAvailable"; 
    public const string FACTION_COLLECTION_AVAILABLE            = "cogFactionCollectionAvailable";

    public const string NETWORK_INVENTORY_RECEIVED              = "cogNetworkNotificationInventoryReceived";
    public const string CORE_DATA_RETRIEVAL_FAILED              = "cogCoreDataRetrievalFailed";
    public const string BOT_DECK_AVAILABLE                      = "cogBotDeckAvailable";
    public const string NETWORK_FULFILLMENT_RECEIVED            = "cogNetworkNotifyFulfillmentReceived";
    public const string NETWORK_ENTITLEMENT_RECEIVED            = "cogNetworkNotifyEntitlementReceived";
    public const string NETWORK_ENTITLEMENTS_RECEIVED           = "cogNetworkNotifyEntitlementsReceived";
    public const string NETWORK_NOTIFY_FRIENDS_LIST_RECEIVED    = "cogNetworkNotifyFriendsListReceived";
    public const string NETWORK_NOTIFY_FRIEND_ADDED             = "cogNetworkNotifyFriendAdded";
    public const string NETWORK_NOTIFY_FRIEND_ACTION            = "cogNetworkNotifyFriendAction";
    public const string GAME_UPDATE_SUBMITTED                   = "cogGameUpdatedSubmitted";
    public const string SERVER_PROPERTIES_RETRIEVED             = "cogServerPropertiesRetrieved";

    public const string GOALS_RETRIEVED                         = "cogGoalTypesRetrieved";
    public const string GOAL_COMPLETED                          = "cogGoalCompleted";
    public const string COMPLETED_GOALS_RETRIEVED               = "cogGoalsRetrieved";
    public const string GOALS_CHECKLIST_RETRIEVED               = "cogGoalsChecklistRetrieved";
    public const string NETWORK_NOTIFICATION_COUNT_RECEIVED     = "cogNetworkNotificationCountReceived";
    public const string NETWORK_NOTIFICATIONS_RECEIVED          = "cogNetworkNotificationsReceived";

    /// <summary>
    /// These values start with "cogNotification", without the "Network" word that the identifiers
    /// carry.
    /// </summary>
    public const string NETWORK_NOTIFICATION_MATCHES_FOUND      = "cogNotificationMatchesFound";
    public const string NETWORK_NOTIFICATION_TURNS_ENDED        = "cogNotificationTurnsEnded";
    public const string NETWORK_NOTIFICATION_CHALLENGES_RECEIVED= "cogNotificationChallengesReceived";
    public const string NETWORK_NOTIFICATION_CHALLENGES_ACCEPTED= "cogNotificationChallengesAccepted";
    public const string NETWORK_NOTIFICATION_CHALLENGES_REJECTED= "cogNotificationChallengesRejected";
    public const string NETWORK_NOTIFICATION_CHAT_RECEIVED      = "cogNotificationChatReceieved";
    public const string NETWORK_NOTIFICATION_GAME_UPDATES_RECEIVED = "cogNotificationGameUpdatesReceieved";
    public const string NETWORK_NOTIFICATION_FORFEITS_RECEIVED     = "cogNotificationForfeitsReceived";

    public const string DOWNLOADING_STARTED                     = "cogDownloadingStarted";
    public const string DOWNLOADING_FINISHED                    = "cogDownloadingFinished";

    public const string OBJECTIVE_COMPLETE                      = "cogObjectiveComplete";

    public const string CANCEL_KEY                              = "cogCancelKey";

    // names
    public const string SCENE_GAME                              = "Game";
    public const string SCENE_GAME_BRIARWOOD                    = "Briarwood";
    public const string SCENE_GAME_EMBERCULT                    = "Embercult";
    public const string SCENE_GAME_STONEHOLD                    = "Stonehold";

    // sounds
    public const string MENU_MUSIC                              = "Conquest_Main Menu_2";
    public const string BRIARWOOD_MUSIC                         = "CONQUEST_Briarwood";
    public const string EMBERCULT_MUSIC                         = "CONQUEST_Embercult";
    public const string STONEHOLD_MUSIC                         = "CONQUEST_Stonehold";

    // neutral menu
    public const string NEUTRAL_MENU_DEACTIVATED                = "cogNeutralMenuDeactivated";
    public const string NEUTRAL_MENU_ACTIVATED                  = "cogNeutralMenuActivated";

    // timing
    public const float  DEFAULT_TWEEN                           = 0.1f;
    public const float  DEFAULT_FADE                            = 0.2f;

    /// <summary>
    /// An int limit kept with the timing values. Nothing in this class enforces it.
    /// </summary>
    public const int    INDIVIDUAL_CARD_SLOT_COUNT_MAX          = 2;

    /// <summary>
    /// A value type with two 16-bit coordinates, each from -32768 to 32767. Assigning a Point2d
    /// copies both fields, and default(Point2d) is (0, 0).
    /// </summary>
    public struct Point2d
    {
        public short x;
        public short y;
        /// <summary>
        /// Both fields must be assigned before this struct constructor returns, so it sets x and y
        /// explicitly.
        /// </summary>
        public Point2d(short x, short y)
        {
            this.x = x;
            this.y = y;
        }
    };

    /// <summary>
    /// A static field, not a const, because Vector2 cannot be const. Vector2 is a struct, so
    /// reading the field gives a copy, but assigning the field itself replaces (-1, -1) for every
    /// reader.
    /// </summary>
    public static Vector2 NoLocationVector = new Vector2(-1, -1);

    /// <summary>
    /// Two integer costs and an amount. ExtraAPGemCost 2 pairs with ExtraAPAmount 3, and
    /// ExtraCardGemCost is 1. They are const, so callers compile the numbers in.
    /// </summary>
    public const int ExtraAPGemCost	= 2;
    public const int ExtraAPAmount	= 3;
    public const int ExtraCardGemCost	= 1;

	
    /// <summary>
    /// Marked [System.Serializable] so that Unity can serialize it inline inside other serialized
    /// objects. A new instance starts with duration 1.0f and every other field at its type's
    /// default.
    /// </summary>
    [System.Serializable]
	public class ProjectileInfo
	{
		/// <summary>
		/// The only field given a starting value. percentThroughAnimationToFireProjectile and the
		/// other floats start at 0.
		/// </summary>
		public float duration = 1.0f;
		public float percentThroughAnimationToFireProjectile;
		/// <summary>
		/// Both bone fields start as Bones.Torso, because Torso is member 0 and Bones.None is the
		/// last member (24). An unset bone is therefore Torso, not None.
		/// </summary>
		public Bones sourceBone;
		public Bones targetBone;
		public Vector3 targetOffset;
		public Vector3 sourceOffset;
		/// <summary>
		/// Starts as PointToPoint, member 0 of ProjectilePathType.
		/// </summary>
		public ProjectilePathType pathType;

		/// <summary>
		/// Needed for bezier curve arc height or maybe some other projectile path option.
		/// </summary>
		public Vector2 pathData;

		/// <summary>
		/// These curves are reference types, so they start as null until assigned or filled in by
		/// serialization.
		/// </summary>
		public AnimationCurve xCurve;
		public AnimationCurve yCurve;

		/// <summary>
		/// Starts as ProjectileOrigin.Self, member 0.
		/// </summary>
		public ProjectileOrigin origin;
		public Vector2 StartLocationTileOffset;
		public float StartLocationHeightOffset;

		public string effectEndPrefab;

		/// <summary>
		/// Starts at 0, and Homing and FlipRotationToFace start as false.
		/// </summary>
		public int PingPongBounces;

		public bool Homing;
        public bool FlipRotationToFace;
	}

	/// <summary>
	/// SerializableAttribute is not inherited, so this subclass repeats it. Without it, Unity would
	/// not serialize WeaponProjectileInfo fields, including the inherited ones.
	/// </summary>
	[System.Serializable]
	public class WeaponProjectileInfo : ProjectileInfo
	{
		public string effectPrefab;
	}

    /// <summary>
    /// The five members follow the same order and spelling as the GameLogic prefab folders above.
    /// For example, "GameLogic/" + GameLogicType.Spells.ToString() + "/" equals SPELL_PREFAB_PATH.
    /// GameLogicType.Conditions is 3, and its folder is CONDITION_PREFAB_PATH.
    /// </summary>
    public enum GameLogicType
    {
        Abilities,
        Spells,
		Enhancements,
        Conditions,
        PlayerConditions
    };

    /// <summary>
    /// Numbered implicitly from None 0, so Any is 8, Dragon is 9 and Angel is 13. Inserting a
    /// member before the end shifts every later number. Stored integer values would then name a
    /// different race.
    /// </summary>
    public enum Race
    {
        None,
        Beast,
        Construct,
        Demon,
        Dwarf,
        Elf,
        Treefolk,
        Undead,
        Any,
        Dragon,
        Fibian,
        Barbarian,
        Drakzar,
		Angel,
    };

    /// <summary>
    /// Briarwood is member 0, so default(Faction) and an unset Faction field are Briarwood, not
    /// None (3). The Description strings match the member names and are read through
    /// System.ComponentModel reflection, not by ToString().
    /// </summary>
    public enum Faction
    {
        [Description("Briarwood")]
        Briarwood,
        [Description("Embercult")]
        Embercult,
        [Description("Stonehold")]
        Stonehold,
        [Description("None")]
        None
    };

    /// <summary>
    /// Implicit numbering runs Unit 0, Spell 1, Enhancement 2, Hero 3, Any 4, Invalid 5, Totem 6,
    /// Soldier 7, Shrine 8, Component 9, AnyCard 10 and EliteToken 11. After that, explicit values
    /// set Avatar 13, AnyCardOrComponent 14 and Mine 16, so 12 and 15 belong to no member. The
    /// default value is Unit.
    /// </summary>
    public enum CardType
    {
        [Description("unit")]
        Unit,
        [Description("spell")]
        Spell,
        [Description("enhancement")]
        Enhancement,
        [Description("hero")]
        Hero,
        [Description("any")]
        Any,
        [Description("invalid")]
        Invalid,
        [Description("totem")]
        Totem,
        [Description("soldier")]
        Soldier,
        [Description("shrine")]
        Shrine,
        [Description("component")]
        Component,
        [Description("anycard")]
        AnyCard,
        [Description("elitetoken")]
        EliteToken,
        [Description("avatar")]
        Avatar = 13,
        [Description("anycardorcomponent")]
        AnyCardOrComponent = 14,
		[Description("mine")]
        Mine = 16,
    };

    /// <summary>
    /// None is 0, then Gold 1, Emerald 2, Amethyst 3 and Invalid 4. This order differs from
    /// CardAttribute, where AmethystCost comes before EmeraldCost, so an integer cast between the
    /// two enums does not keep the resource name.
    /// </summary>
    public enum ResourceType
    {
        None,
        Gold,
        Emerald,
        Amethyst,
        Invalid
    };

    /// <summary>
    /// The values are -1 and +1, so (int)facing is a sign. For example, (int)Facing.Left * 2 is -2.
    /// default(Facing) is 0, which matches neither member.
    /// </summary>
    public enum Facing
    {
        Left = -1,
        Right = +1
    }

    /// <summary>
    /// None is set to 0 explicitly, so default(Gender) and an unset field read as None.
    /// </summary>
    public enum Gender
    {
        None = 0,
        Male,
        Female
    }

    public enum ArmorType
    {
        Cloth,
        Armor,
        Bone,
        Stone,
        Wood
    }

    public enum AttackType
    {
        Gun,
        Blade,
        Claw,
        Blunt,
        Magic,
        Fire
    }

    public enum AttackDirection
    {
        Above,
        Front,
        Back,
        Below
    }

    /// <summary>
    /// The numbers are 0 and 8 to 13, inside Unity's 0 to 31 layer range. Values 8 and above are
    /// user-defined layers. The Description strings are separate from the numbers and are read only
    /// through reflection.
    /// </summary>
    public enum DisplayLayers
    {
        [Description("Default")]
        DEFAULT = 0,
        [Description("Background Layer")]
        BACKGROUND = 8,
        [Description("GUI")]
        GUI = 9,
        [Description("Skyline")]
        SKYLINE = 10,
        [Description("Map Base")]
        MAP_BASE = 11,
        [Description("Map Tiles")]
        MAP_TILES = 12,
        [Description("Map Objects")]
        MAP_OBJECTS = 13
    }

    /// <summary>
    /// Numbered 0 to 3 in declared order, with Common the default.
    /// </summary>
    public enum CardRarity
    {
        Common = 0,
        Uncommon,
        Rare,
        Exotic
    }

    public enum ReleaseSet
    {
        Release = 0,
        Expansion1
    }

    /// <summary>
    /// The numbers are explicit and have gaps: 4 and 6 to 100 belong to no member. RankedQuick 101
    /// and FriendlyQuick 102 are each 100 above Ranked 1 and Friendly 2.
    /// </summary>
    public enum GameType
    {
        // on-line
        Test = 0,
        Ranked = 1,
        Friendly = 2,
        Bot = 3,

        // off-line
        Tutorial = 5,

        // online varients
        RankedQuick = 101,
        FriendlyQuick = 102,
    };

    /// <summary>
    /// The Description strings are short display labels, such as "DMG" for Damage. They are read
    /// through reflection and do not change the member values 0 to 7.
    /// </summary>
    public enum UnitAttribute
    {
        [Description("MAX HP")]
        MaximumHitPoints,
        [Description("DMG")]
        Damage,
        [Description("DEF")]
        Defense,
        [Description("MOVE")]
        Move,
        [Description("CRIT")]
        CriticalHit,
        [Description("COST")]
        DeploymentCost,
        [Description("Range")]
        Range,
        [Description("Number Of Attacks")]
        NumberOfAttacks
    }

    /// <summary>
    /// Numbered AP 0, Card 1, Retry 2. AP is the default.
    /// </summary>
    public enum DeckOptions
    {
        AP,
        Card,
        Retry
    }

    /// <summary>
    /// The member names match the four cost fields on DeckEntry. The order differs from
    /// ResourceType: here AmethystCost is 1 and EmeraldCost is 2.
    /// </summary>
    public enum CardAttribute
    {
        [Description("Gold Cost")]
        GoldCost,
        [Description("Amethyst Cost")]
        AmethystCost,
        [Description("Emerald Cost")]
        EmeraldCost,
        [Description("Neutral Cost")]
        NeutralCost
    }

    /// <summary>
    /// Dagger 1, Shield 2, Staff 3, Sword 4 and Hammer 5. The matching names in WeaponType carry
    /// different numbers.
    /// </summary>
    public enum OffhandItemType
    {
        None,
        Dagger,
        Shield,
        Staff,
        Sword,
        Hammer,
    }

    public enum UnitType
    {
        Soldiers,
        Totems
    }

    /// <summary>
    /// None is 0 and is the default. The later members take 1 to 10 in declared order.
    /// </summary>
    public enum ConditionEffectType
    {
        None,
        CardAttributeChangingEffect,    // -> changes the attributes directly on the card instead of an attribute override stack on the unit
        UnitAttributeChangingEffect,    // -> changes the attributes in an override stack on the unit
        ControllerChangingEffect,
        Stealth,
        AbilitySwap,
        DeflectDamage,
        UnitActionDisablingEffect,
        Hover,
        Visual,
        RemoveConditionOnMovement
    }

    public enum MovementType
    {
        Walk,
        Fly,
        Teleport,
        Jump,
        Any
    }

    /// <summary>
    /// Buff is 0, so an unset ConditionType reads as Buff.
    /// </summary>
    public enum ConditionType
    {
        Buff,
        Debuff
    }

    public enum ProjectilePathType
    {
        PointToPoint,
        BezierCurve,
        AnimationCurve
    }

    /// <summary>
    /// Self is member 0 and is the value a new ProjectileInfo.origin holds.
    /// </summary>
    public enum ProjectileOrigin
    {
        Self,
        Hero,
        Location,
        PriorTarget
    }

    public enum AdditionalCardRequirements
    {
        None,
        HasCardsInGraveyard,
        OpposingPlayerHasValidMine,
        HasNonHeroAlliedUnitOnBoard
    }

    public enum SpecialAnimationType
    {
        None,
        Robe,
        Flying
    }

    /// <summary>
    /// Dagger is 1 in both this enum and OffhandItemType, but Staff is 2 here and 3 there, Hammer
    /// is 4 here and 5 there, and Sword is 6 here and 4 there. An integer cast between the two
    /// enums does not keep the weapon name.
    /// </summary>
    public enum WeaponType
    {
        None = 0,
        Dagger,
        Staff,
        Axe,
        Hammer,
        Mace,
        Sword,
        Gun,
        Throw,
        Claw,
        Fist,
        Bow,
        Breath,
        Bite,
        Wing,
        Tail
    }

    public enum SpellType
    {
        Spells,
        Enhancements
    }

    public enum FloatingTextColors
    {
        Normal,
        Heal
    }

    /// <summary>
    /// Numbered Torso 0 through FrontWingArm 23, with None last at 24. Adding a bone before None
    /// renumbers None. The spaced lowercase Description strings are read only through reflection.
    /// </summary>
    public enum Bones
    {
        // ReSharper disable InconsistentNaming
        [Description("torso")]
        Torso,
        [Description("head")]
        Head,

        [Description("front upper arm")]
        FrontUpperArm,
        [Description("front lower arm")]
        FrontLowerArm,
        [Description("front hand")]
        FrontHand,
        [Description("front weapon")]
        FrontWeapon,
        [Description("front weapon end")]
        FrontWeaponEnd,

        [Description("back upper arm")]
        BackUpperArm,
        [Description("back lower arm")]
        BackLowerArm,
        [Description("back hand")]
        BackHand,
        [Description("back weapon")]
        BackWeapon,
        [Description("back weapon end")]
        BackWeaponEnd,

        [Description("cape")]
        Cape,
        [Description("back piece")]
        BackPiece,

        [Description("skirt")]
        Skirt,

        [Description("front upper leg")]
        FrontUpperLeg,
        [Description("front lower leg")]
        FrontLowerLeg,
        [Description("front foot")]
        FrontFoot,

        [Description("back upper leg")]
        BackUpperLeg,
        [Description("back lower leg")]
        BackLowerLeg,
        [Description("back foot")]
        BackFoot,

        [Description("shadow")]
        Shadow,

        [Description("back wing arm")]
        BackWingArm,

        [Description("front wing arm")]
        FrontWingArm,

        [Description("none")]
        None
        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// The values are explicit, and None 0 is the default. AttackType also has Magic and Fire, but
    /// as 4 and 5 there, while here Fire is 2 and Magic is 3.
    /// </summary>
    public enum DamageType
    {
        None = 0,
        Physical = 1,
        Fire = 2,
        Magic = 3
    };

    /// <summary>
    /// Deployment is member 0, so an unset SpawnType reads as Deployment.
    /// </summary>
    public enum SpawnType
    {
        Deployment,
        Deserialization,
        ScenarioSetup
    }
	
    /// <summary>
    /// A value type, so copies are independent. When no value is set, type is CardType.Unit, the
    /// four costs are 0, and name and id are null.
    /// </summary>
    public struct DeckEntry
    {
        public string name;
        public string id;
        public CardType type;
        public int amethystCost;
        public int emeraldCost;
        public int goldCost;
        public int neutralCost;
    }

    /// <summary>
    /// Inside CogConstants, the bare name Environment means this nested enum. Reaching
    /// System.Environment from within the class needs the full System.Environment name.
    /// </summary>
    public enum Environment
    {
        Development,
        Test,
        Production
    };

    /// <summary>
    /// OSX is member 0 and the default, while None is last at 4.
    /// </summary>
    public enum Platform
    {
        OSX,
        Windows,
        iOS,
        WebPlayer,
        None
    };

    /// <summary>
    /// Card is 0 and the default, and the members take 0 to 4 in declared order.
    /// </summary>
    public enum RewardCrateCategories
    {
        Card,
        EliteToken,
        Exp,
        GoldCoins,
        Component
    };
	
	/// <summary>
	/// Each Description holds a resource path under "Effects/", not a display label. Reading it
	/// needs reflection, and the member values are Generic 0 and Lightning 1.
	/// </summary>
	public enum DamageHitEffect
	{
        [Description("Effects/Impact_Hit")]
        Generic,
        [Description("Effects/Impact_Lightning")]
        Lightning
	};
};
