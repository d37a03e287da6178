/*
 * While a user is logged in, this long-polls the server for notifications, sorts each batch by
 * type and rebroadcasts every non-empty group. It also keeps a list of received notifications that
 * callers query and then flag as handled. The login and logout notifications toggle fetching.
 * Update sends one long-poll request whenever _readyToFetch is set, and clears it;
 * OnNotificationsReceived, which is reached through "cogNetworkNotificationsReceived", sets it
 * again. This way only one poll is outstanding at a time. A reply that reports failure records the
 * time, and the next poll waits more than one second after it.
 */
using System.Collections.Generic;
using UnityEngine;
using CogNetwork.Shared;
using CogNetwork.GameService;
using CogNetwork.ProfileService;
using CogNetwork.MatchmakingService;

namespace CogNetwork
{
	public class CogNetworkNotificationManager : CogMonoBehaviour
	{
		/// <summary>
		/// Enum.Parse without ignoreCase is used on the server's type strings, so they must match
		/// these names exactly; an unknown string throws and abandons the rest of the batch.
		/// </summary>
		public enum NotificationType
		{
			MatchFoundNotification = 0,
			EndTurnNotification,
			ChallengeReceivedNotification,
			ChallengeAcceptedNotification,
			ChallengeRejectedNotification,
			FriendRequestReceivedNotification,
			FriendRequestAcceptedNotification,
			FriendRequestRejectedNotification,
			ChatNotification,
			GameUpdateNotification,
			ForfeitNotification
		};

		private static CogNetworkNotificationManager _instance;

		/// <summary>
		/// True between login and logout; it gates polling together with _readyToFetch.
		/// </summary>
		private bool _fetchingNotifications;
		/// <summary>
		/// True when no poll is outstanding; cleared as a poll is sent and restored once its reply
		/// is processed.
		/// </summary>
		private bool _readyToFetch;
		/// <summary>
		/// realtimeSinceStartup of the last reply that reported failure; zero until one arrives.
		/// </summary>
		private float _lastFailTime;

		/// <summary>
		/// Notifications stay here until FlagNotificationsAsHandled removes them or, for end-turn
		/// notifications, a newer turn of the same game replaces them.
		/// </summary>
		private List<Notification> _notifications = new List<Notification>();

		public static CogNetworkNotificationManager Instance
		{
			get
			{
				return _instance;
			}
		}

		protected override void Awake()
		{
			_instance = this;
		}

		protected override void Start()
		{
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedIn", StartFetchingNotifications);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogUserLoggedOut", StopFetchingNotifications);
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogNetworkNotificationsReceived", OnNotificationsReceived);
		}

		protected override void Update()
		{
			if(_readyToFetch && _fetchingNotifications && !_quitting && Time.realtimeSinceStartup > _lastFailTime + 1.0f)
			{
				// Cleared before sending, so the next frame cannot issue a second poll while this
				// one is in flight.
				_readyToFetch = false;
				try
				{
					CogNetworkController.Instance.Send(new CogNetwork.NotificationService.GetNotificationsRequest(), true);
				}
				catch(System.Exception e)
				{
					CogUtil.LogError("An error occurred while fetching notifications: " + e.Message);
					Debug.LogException(e);
					// If Send throws, the flag is restored so the next frame can try again.
					_readyToFetch = true;
				}
			}
		}

		public void StartFetchingNotifications(Dictionary<string, object> notificationData)
		{
			Debug.Log("Starting notification fetching");
			// Both flags are set, so the first poll goes out on the next Update.
			_readyToFetch = true;
			_fetchingNotifications = true;
		}

		private void OnNotificationsReceived(Dictionary<string, object> notificationData)
		{
			try
			{
				// A reply without a boolean "success" entry, or whose "notifications" entry is not
				// a List<Notification>, makes a cast throw, which the catch below logs.
				if((bool)notificationData["success"])
				{
					List<Notification> responseNotifications = (List<Notification>)notificationData["notifications"];
					if(responseNotifications != null)
					{
						Debug.Log("Found notifications. Count is " + responseNotifications.Count);
						List<MatchFoundNotification> matches = new List<MatchFoundNotification>();
						List<EndTurnNotification> turns = new List<EndTurnNotification>();
						List<ChallengeReceivedNotification> challengesReceived = new List<ChallengeReceivedNotification>();
						List<ChallengeAcceptedNotification> challengesAccepted = new List<ChallengeAcceptedNotification>();
						List<ChallengeRejectedNotification> challengesRejected = new List<ChallengeRejectedNotification>();
						List<ChatNotification> chats = new List<ChatNotification>();
						List<GameUpdateNotification> gameUpdates = new List<GameUpdateNotification>();
						List<ForfeitNotification> forfeits = new List<ForfeitNotification>();

						foreach(Notification notification in responseNotifications)
						{
							bool wasHandled = false;
							NotificationType type = (NotificationType)System.Enum.Parse(typeof(NotificationType), notification.type);
							Debug.Log("notification type is '" + notification.type + "' (" + type + ")");
							// A single leading comma is removed before the content is decoded.
							if(notification.content[0] == ',')
							{
								notification.content = notification.content.Substring(1);
							}
							switch(type)
							{
							case NotificationType.MatchFoundNotification:
								MatchFoundNotification matchFoundNotification = CogUtil.Decode<MatchFoundNotification>(notification.content);
								matches.Add(matchFoundNotification);
								break;
							case NotificationType.EndTurnNotification:
								EndTurnNotification endTurnNotification = CogUtil.Decode<EndTurnNotification>(notification.content);

								// At most one stored end-turn notification for the same game with
								// a lower ordinal is dropped; the break is needed because removing
								// from _notifications inside this foreach would make the
								// enumerator throw.
								foreach(Notification oldNotification in _notifications)
								{
									NotificationType oldNotificationType = (NotificationType)System.Enum.Parse(typeof(NotificationType), oldNotification.type);
									if(oldNotificationType == NotificationType.EndTurnNotification)
									{
										EndTurnNotification oldTurnNotification = CogUtil.Decode<EndTurnNotification>(oldNotification.content);
										if(oldTurnNotification.gameId == endTurnNotification.gameId && oldTurnNotification.ordinal < endTurnNotification.ordinal)
										{
											_notifications.Remove(oldNotification);
											break;
										}
									}
								}

								// Within this batch, a new turn drops earlier turns of the same
								// game with a lower ordinal and keeps those with an equal or
								// higher one. For game 7, ordinals 3 then 5 leave only 5, while 5
								// then 3 leave both.
								List<EndTurnNotification> toRemove = new List<EndTurnNotification>();

								foreach(EndTurnNotification turn in turns)
								{
									if(turn.gameId == endTurnNotification.gameId)
									{
										if(turn.ordinal >= endTurnNotification.ordinal)
										{
											continue;
										}
										toRemove.Add(turn);
									}
								}
								// The removal runs in a second loop because changing turns while
								// enumerating it would throw.
								foreach(EndTurnNotification turn in toRemove)
								{
									turns.Remove(turn);
								}
								turns.Add(endTurnNotification);
								break;
							case NotificationType.ChallengeReceivedNotification:
								ChallengeReceivedNotification challengeReceivedNotification = CogUtil.Decode<ChallengeReceivedNotification>(notification.content);
								challengesReceived.Add(challengeReceivedNotification);
								break;
							case NotificationType.ChallengeAcceptedNotification:
								ChallengeAcceptedNotification challengeAcceptedNotification = CogUtil.Decode<ChallengeAcceptedNotification>(notification.content);
								challengesAccepted.Add(challengeAcceptedNotification);
								break;
							case NotificationType.ChallengeRejectedNotification:
								ChallengeRejectedNotification challengeRejectedNotification = CogUtil.Decode<ChallengeRejectedNotification>(notification.content);
								challengesRejected.Add(challengeRejectedNotification);
								break;
							case NotificationType.ChatNotification:
								ChatNotification chatNotification = CogUtil.Decode<ChatNotification>(notification.content);
								chats.Add(chatNotification);
								break;
							case NotificationType.GameUpdateNotification:
								GameUpdateNotification gameUpdate = CogUtil.Decode<GameUpdateNotification>(notification.content);
								gameUpdates.Add(gameUpdate);
								break;
							case NotificationType.ForfeitNotification:
								ForfeitNotification forfeitNotification = CogUtil.Decode<ForfeitNotification>(notification.content);
								forfeits.Add(forfeitNotification);
								break;
							}
							if(!wasHandled)
							{
								// Each parsed notification is stored, including the friend-request
								// types, which have no case above and are therefore stored but
								// never broadcast.
								_notifications.Add(notification);
							}
						}
						// After the whole batch is sorted, each non-empty group is sent once in
						// this order, under its own notification name and key; an empty group is
						// not sent.
						if(matches.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationMatchesFound", "matches", matches);
						}
						if(turns.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationTurnsEnded", "turnsEnded", turns);
						}
						if(challengesReceived.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationChallengesReceived", "challenges", challengesReceived);
						}
						if(challengesAccepted.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationChallengesAccepted", "challenges", challengesAccepted);
						}
						if(challengesRejected.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationChallengesRejected", "challenges", challengesRejected);
						}
						if(chats.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationChatReceieved", "chat", chats);
						}
						if(gameUpdates.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationGameUpdatesReceieved", "gameUpdates", gameUpdates);
						}
						if(forfeits.Count > 0)
						{
							CogNotificationController.Instance.SendNotification("cogNotificationForfeitsReceived", "forfeits", forfeits);
						}
					}
				}
				else
				{
					// The failure time delays the next poll by more than one second.
					_lastFailTime = Time.realtimeSinceStartup;
				}
			}
			catch(System.Exception e)
			{
				// An exception here abandons the rest of the batch: notifications already stored
				// stay in _notifications, but if the throw comes inside the loop none of the
				// groups is broadcast.
				Debug.LogError("Error caught when handling notifications: " + e.Message);
				Debug.LogException(e);
			}
			// Re-armed after success and failure alike, so polling continues for as long as
			// _fetchingNotifications is set.
			_readyToFetch = true;
		}

		public void StopFetchingNotifications(Dictionary<string, object> notificationData)
		{
			Debug.Log("Stopping notification fetching");
			// Only new polls stop; a poll already in flight still completes and its reply is
			// processed.
			_fetchingNotifications = false;
		}

		public List<Notification> GetNotifications(NotificationType notificationType)
		{
			// An id of -1 means no id filter.
			return GetNotifications(notificationType, -1);
		}

		public List<Notification> GetNotifications(NotificationType notificationType, long id)
		{
			List<Notification> notifications = new List<Notification>();

			foreach(Notification notification in _notifications)
			{
				NotificationType type = (NotificationType)System.Enum.Parse(typeof(NotificationType), notification.type);
				if(type == notificationType)
				{
					// The id filters only end-turn notifications, by gameId; for any other type, a
					// non-negative id has no effect and every notification of that type is
					// returned.
					if(id != -1)
					{
						switch(type)
						{
						case NotificationType.EndTurnNotification:
							EndTurnNotification endTurnNotification = CogUtil.Decode<EndTurnNotification>(notification.content);
							if(endTurnNotification.gameId != id)
							{
								continue;
							}
							break;
						}
					}
					notifications.Add(notification);
				}
			}
			return notifications;
		}

		public void FlagNotificationsAsHandled(NotificationType notificationType)
		{
			FlagNotificationsAsHandled(notificationType, -1);
		}

		public void FlagNotificationsAsHandled(NotificationType notificationType, long id)
		{

			// Matches are collected first and removed afterwards, because removing while
			// enumerating _notifications would throw.
			List<Notification> notifsToRemove = GetNotifications(notificationType, id);
			foreach(Notification notification in notifsToRemove)
			{
				_notifications.Remove(notification);
			}
		}

		protected override void OnDestroy()
		{
			// A null argument is accepted because StopFetchingNotifications never reads it.
			StopFetchingNotifications(null);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedIn", StartFetchingNotifications);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogUserLoggedOut", StopFetchingNotifications);
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogNetworkNotificationsReceived", OnNotificationsReceived);
		}
	}
}
