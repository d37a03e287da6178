/*
 * Keeps track of whether the local player is in the timed matchmaking queue and whether they have
 * a timed friend challenge outstanding, and sends the matchmaking and challenge requests. Each
 * request method builds a request object and hands it to CogNetworkController, and the results
 * come back later as notifications. Start subscribes to those notifications, and their handlers
 * are the only code that changes the three public state properties. Awake publishes the singleton
 * and keeps it alive across scene loads so that this state survives scene changes. On application
 * quit the state decides whether to leave the timed queue and rescind the timed challenge.
 */
using System.Collections.Generic;
using CogNetwork.MatchmakingService;
using CogNetwork.GameService;

using UnityEngine;


    public class CogGameQueueController : CogMonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and never cleared, so Instance returns null until some instance has
        /// run Awake.
        /// </summary>
        private static CogGameQueueController _instance;

        /// <summary>
        /// Gets the instance of our game queue controller.
        /// </summary>
        public static CogGameQueueController Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Set to true when a matchmaker check or an enter-queue notification reports game type
        /// 101. Only OnLeftMatchmaker sets it back to false.
        /// </summary>
        public bool InTimedMatchmakingQueue { get; private set; }
        /// <summary>
        /// Set together with TimedChallengeId. Every handler that clears it also resets
        /// TimedChallengeId to 0.
        /// </summary>
        public bool HasIssuedTimedFriendlyChallenge { get; private set; }
        /// <summary>
        /// Holds the server id of the outstanding timed challenge and is 0 when there is none. The
        /// rescind, accept and reject handlers compare incoming ids against it.
        /// </summary>
        public long TimedChallengeId { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            _instance = this;
            // Keeping the object across scene loads keeps the queue and challenge flags intact, so
            // OnApplicationQuit can still act on them from any scene.
            DontDestroyOnLoad(this);
        }

        protected override void Start()
        {
            base.Start();

            // Start depends on CogNotificationController.Instance already being set. Each
            // notification name is bound to the handler that updates the matching piece of state.
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogGamesListRetrieved", OnRetrievedGamesList);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogMatchmakerChecked", OnMatchmakerChecked);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogEnteredMatchmakingQueue", OnEnteredMatchmakingQueue);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogFriendChallenged", OnFriendChallenged);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogLeftMatchmaker", OnLeftMatchmaker);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogChallengeRescinded", OnChallengeRescinded);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogNotificationChallengesAccepted", OnChallengesAccepted);
            CogNotificationController.Instance.AddListenerForNotificationWithResponder(this,"cogNotificationChallengesRejected", OnChallengesRejected);
        }

        #region NETWORK METHODS
        public void EnterMatchmakingQueue(long heroId, bool timed)
        {
            CogNetwork.MatchmakingService.EnterMatchmakerRequest request = new CogNetwork.MatchmakingService.EnterMatchmakerRequest();
            request.deckId = heroId;
            // Timed maps to game type 101 and untimed to 1. LeaveMatchmakingQueue uses the same
            // mapping, and the handlers test for 101 to detect the timed queue.
            request.gameTypeId = timed ? 101 : 1;
            request.clientVersion = "1.0.10";

            // The milestone is dispatched before the send, whether or not the server later accepts
            // the request.
            CogEventController.Instance.DispatchPlayerMilestone("First.RankedMatch", heroId.ToString());

            CogNetwork.CogNetworkController.Instance.Send(request);
        }

        public void LeaveMatchmakingQueue(bool timed)
        {
            LeaveMatchmakerRequest request = new LeaveMatchmakerRequest();
            request.gameTypeId = timed ? 101 : 1;
            CogNetwork.CogNetworkController.Instance.Send(request);
        }

        public void CreateBotGame(long heroId, CogLevelData botLevelData)
        {
            CreateBotGameRequest request = new CreateBotGameRequest();
            request.deckId = heroId;
            // The game state string is built from the scenario path plus the hero id. For example,
            // a hero id of 42 gives "<scenario path>: selectedHero.CardInstanceID 42".
            request.gameState = botLevelData.GetFullScenarioPath() + ": selectedHero.CardInstanceID " + heroId;
            // A negative level id leaves campaignLevelContentId at its default, so only real
            // campaign levels send a content id.
            if (botLevelData.id > -1) {
                request.campaignLevelContentId = botLevelData.id;
            }
            CogNetwork.CogNetworkController.Instance.Send(request);
        }

        public void CreateChallenge(long heroId, bool timed, long challengingUserId)
        {
            SubmitChallengeRequest request = new SubmitChallengeRequest();
            request.deckId = heroId;
            // The timed flag travels with the request. OnFriendChallenged later reads "isTimed"
            // from the reply to decide whether to record the challenge.
            request.isTimed = timed;
            request.userIdFriend = challengingUserId;
            request.clientVersion = "1.0.10";

            CogEventController.Instance.DispatchPlayerMilestone("First.FriendChallengeSent", heroId.ToString());

            CogNetwork.CogNetworkController.Instance.Send(request);
        }

        public void AcceptChallenge(long heroId, long gameQueueId)
        {
            AcknowledgeChallengeRequest request = new AcknowledgeChallengeRequest();
            request.deckId = heroId;
            request.gameQueueId = gameQueueId;

            CogEventController.Instance.DispatchPlayerMilestone("First.FriendChallengeAccept", heroId.ToString());

            CogNetwork.CogNetworkController.Instance.Send(request);
        }

        public void DeclineChallenge(long gameQueueId)
        {
            // Uses the same request type as AcceptChallenge but leaves deckId unset and dispatches
            // no milestone.
            AcknowledgeChallengeRequest request = new AcknowledgeChallengeRequest();
            request.gameQueueId = gameQueueId;
            CogNetwork.CogNetworkController.Instance.Send(request);
        }

        public void RescindChallenge(long gameQueueId)
        {
            RescindChallengeRequest request = new RescindChallengeRequest();
            request.gameQueueId = gameQueueId;
            CogNetwork.CogNetworkController.Instance.Send(request);
        }
        #endregion

        #region NOTIFICATION RESPONDING METHODS
        /// <summary>
        /// Indexes "success" directly, so the key must be present and hold a boxed bool, or the
        /// lookup or cast throws.
        /// </summary>
        private void OnRetrievedGamesList(Dictionary<string, object> notificationData)
        {
            if (!(bool)notificationData["success"])
            {
                return;
            }
            
            // Skips a null or empty list. The value must be a List of Challenge, otherwise the
            // cast throws.
            if (notificationData["challenges"] != null && ((List<CogNetwork.GameService.Challenge>)notificationData["challenges"]).Count > 0)
            {
                foreach (CogNetwork.GameService.Challenge challenge in (List<CogNetwork.GameService.Challenge>)notificationData["challenges"])
                {
                    // Challenges of game type 102 are treated as the timed friendly challenge. If
                    // several match, the last one in the list decides TimedChallengeId. This
                    // handler never clears the flag.
                    if (challenge.gameType.id == 102)
                    {
                        HasIssuedTimedFriendlyChallenge = true;
                        TimedChallengeId = challenge.id;
                    }
                }
            }
        }

        private void OnMatchmakerChecked(Dictionary<string, object> notificationData)
        {
            if (!(bool)notificationData["success"])
            {
                return;
            }
            
            // The as-cast yields null when "counts" is not a List of MatchmakerCheckMessage, and
            // the foreach then throws.
            List<MatchmakerCheckMessage> matchmakingCounts = notificationData["counts"] as List<MatchmakerCheckMessage>;
            foreach (MatchmakerCheckMessage matchmakerCheck in matchmakingCounts)
            {
                // Only a positive count for type 101 marks the player as queued. A zero count
                // leaves the flag unchanged rather than clearing it.
                if (matchmakerCheck.gameTypeId == 101 &&
                    matchmakerCheck.count > 0)
                {
                    Debug.LogError("in timed matchmaking");
                    InTimedMatchmakingQueue = true;
                }
            }
        }

        private void OnEnteredMatchmakingQueue(Dictionary<string, object> notificationData)
        {
            if (notificationData.ContainsKey("success") && (bool)notificationData["success"])
            {
                // The id must be boxed as a long. A boxed int here would throw
                // InvalidCastException on unboxing.
                long gameTypeId = (long)notificationData["gameTypeId"];
                if (gameTypeId == 101)
                {
                    InTimedMatchmakingQueue = true;
                }
            }
        }

        private void OnFriendChallenged(Dictionary<string, object> notificationData)
        {
            // The "isTimed" check means untimed challenges are never recorded, so only one timed
            // challenge id is held at a time.
            if (notificationData.ContainsKey("success") && (bool)notificationData["success"] && (bool)notificationData["isTimed"])
            {
                HasIssuedTimedFriendlyChallenge = true;
                TimedChallengeId = (long)notificationData["gameQueueId"];
            }
        }

        private void OnLeftMatchmaker(Dictionary<string, object> notificationData)
        {
            // Leaving any queue other than type 101 leaves the timed flag untouched.
            if (notificationData.ContainsKey("success") && (bool)notificationData["success"] && (long)notificationData["gameTypeId"] == 101)
            {
                InTimedMatchmakingQueue = false;
            }
        }

        private void OnChallengeRescinded(Dictionary<string, object> notificationData)
        {
            if (notificationData.ContainsKey("success") && (bool)notificationData["success"])
            {
                // A rescind clears the state only when it names the recorded timed challenge. For
                // example, rescinding id 7 while TimedChallengeId is 9 changes nothing.
                long challengeId = (long)notificationData["id"];
                if (challengeId == TimedChallengeId)
                {
                    HasIssuedTimedFriendlyChallenge = false;
                    TimedChallengeId = 0;
                }
            }
        }

        private void OnChallengesAccepted(Dictionary<string, object> notificationData)
        {
            // No "success" check here: "challenges" must hold a List of
            // ChallengeAcceptedNotification. Any entry whose gameQueueId equals the timed
            // challenge id resets the state.
            List<ChallengeAcceptedNotification> acceptedChallenges = (List<ChallengeAcceptedNotification>)notificationData["challenges"];
            foreach (ChallengeAcceptedNotification accepted in acceptedChallenges)
            {
                if (accepted.gameQueueId == TimedChallengeId)
                {
                    HasIssuedTimedFriendlyChallenge = false;
                    TimedChallengeId = 0;
                }
            }
        }

        private void OnChallengesRejected(Dictionary<string, object> notificationData)
        {
            // Works like OnChallengesAccepted, but for rejections of the recorded timed challenge.
            List<ChallengeRejectedNotification> rejectedChallenges = (List<ChallengeRejectedNotification>)notificationData["challenges"];
            foreach (ChallengeRejectedNotification rejected in rejectedChallenges)
            {
                if (rejected.gameQueueId == TimedChallengeId)
                {
                    HasIssuedTimedFriendlyChallenge = false;
                    TimedChallengeId = 0;
                }
            }
        }
        #endregion // NOTIFICATION RESPONDING METHODS

        #region UNITY ENGINE METHODS
        /// <summary>
        /// Leaving the queue and rescinding happen only when the flags are set, so an untimed queue
        /// or challenge is left alone on quit.
        /// </summary>
        protected override void OnApplicationQuit()
        {
            base.OnApplicationQuit();

            if (InTimedMatchmakingQueue)
            {
                LeaveMatchmakingQueue(true);
            }

            if (HasIssuedTimedFriendlyChallenge)
            {
                RescindChallenge(TimedChallengeId);
            }
        }
        #endregion // UNITY ENGINE METHODS
    }
