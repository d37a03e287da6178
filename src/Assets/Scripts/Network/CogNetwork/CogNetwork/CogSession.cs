/*
 * Holds the login session as a single, lazily created object and drives the login sequence.
 * RequestLogin sends the authenticate request; AuthenticateResponseHandler then passes the reply
 * to Login, which stores the token and deck flag, logs the player in and requests server
 * properties. OnServerPropertiesRetrieved stores the properties and requests goals, and
 * OnGoalsRetrieved stores the goals and announces "cogUserLoggedIn". Each stage registers its
 * listener before sending the request it waits on. A failure at either stage shows a dialog and
 * sends "cogUserLoggedOut"; the static helpers read login state from the player controller and
 * saved prefs.
 */
using UnityEngine;
using CogNetwork.Shared;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.CoreDataService;
using CogNetwork.GameService;

namespace CogNetwork
{
	public class CogSession
	{	
        /// <summary>
        /// The shared session: built on first read of Instance and dropped by Clear.
        /// </summary>
        private static CogSession instance;
		
		// [[ Fields ]]!
		private bool _firstTimeUser = false;
		private string _token;
        /// <summary>
        /// Overwritten by Login from auth.hasInitialDeck, so the default only matters before a
        /// login reply arrives.
        /// </summary>
        private bool _hasSetInitialDeck = true; //default true since if we have no deck, we don't need to create one 

        /// <summary>
        /// Private, so Instance is the only way to get a session.
        /// </summary>
        private CogSession()
        {
			
        }

        public static CogSession Instance
        {
            get
            {
                if (instance == null)
                    instance = new CogSession();

                return instance;
            }
        }

        /// <summary>
        /// Only drops the static reference; the next Instance read builds a fresh session with a
        /// null token and default flags, while code still holding the old object keeps it.
        /// </summary>
        public void Clear()
        {
            instance = null;
        }

		// ------ [[ Properties ]]
        public string Token
        {
            // Null until Login has stored the server's token.
            get { return _token; }
        }
		
		/// <summary>
		/// The three validators reject only null and empty strings, so a single space " " counts as
		/// valid.
		/// </summary>
		public static bool IsValidUsername(string username)
		{
			return username != null && username != string.Empty;
		}
		
		public static bool IsValidEmail(string email)
		{
			return email != null && email != string.Empty;
		}
		
		public static bool IsValidPassword(string pwd)
		{
			return pwd != null && pwd != string.Empty;
		}
		// ------ [[ Functionality ]]
		
        public void RequestLogin(string username, string password, bool firstTimeUser = false)
        {
            
            // Announced before the request goes out, so listeners hear it ahead of any reply.
            CogNotificationController.Instance.SendNotification("cogUserAuthenticating");
            
            // Remembered across the asynchronous reply chain for the check in OnGoalsRetrieved.
            _firstTimeUser = firstTimeUser;
            AuthenticateRequest msg = new AuthenticateRequest();
            msg.name = username;
            msg.password = password;
            // A fixed client version string is sent with every login.
            msg.clientVersion = "1.0.10";
            CogNetworkController.Instance.Send(msg);
        }

        /// <summary>
        /// Called with the original request so the plain password can be handed to the player
        /// controller along with the id and name from the reply.
        /// </summary>
        public void Login(AuthenticateRequest request, AuthenticateResponse auth)
        {
            _token = auth.token;
            _hasSetInitialDeck = auth.hasInitialDeck; 

            CogPlayerController.Instance.LoginPlayer(auth.userId, auth.name, request.password, null, null);

			// The listener is registered before the request is sent so the reply notification
			// finds a responder.
			CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogServerPropertiesRetrieved", OnServerPropertiesRetrieved);
			GetServerPropertiesRequest msg = new GetServerPropertiesRequest();
			CogNetworkController.Instance.Send(msg);
		}

		void OnServerPropertiesRetrieved(Dictionary<string, object> notificationData)
		{
			// The casts throw if the key is missing or holds another type; nothing here catches
			// that.
			bool success = (bool)notificationData["success"];
			
			if(success)
			{
				Dictionary<string, string> properties = (Dictionary<string, string>)notificationData["properties"];
				CogServerPropertiesController.Instance.SetProperties(properties);
				
				// Chains the next stage the same way: listen for goals, then request them.
				CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogGoalTypesRetrieved", OnGoalsRetrieved);
				GetGoalsRequest msg = new GetGoalsRequest();
        		CogNetworkController.Instance.Send(msg);
			}
			else
			{
				string errorMessage = (string)notificationData["error"];
				CogWindowController.Instance.DisplayOKDialog("Unable to Log In", errorMessage);
				CogNotificationController.Instance.SendNotification("cogUserLoggedOut");
			}
			
			// Runs after either branch, so a later "cogServerPropertiesRetrieved" does not
			// re-enter this method.
			CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogServerPropertiesRetrieved", OnServerPropertiesRetrieved);
		}

		void OnGoalsRetrieved(Dictionary<string, object> notificationData)
		{
			bool success = (bool)notificationData["success"];
			
			if(success)
			{
				List<Goal> goals = (List<Goal>)notificationData["goals"];
				CogGoalsController.Instance.SetGoals(goals);
				
				CogNotificationController.Instance.SendNotification("cogUserLoggedIn");

				// Only a returning user whose account has no initial deck gets the picker; for
				// example hasInitialDeck false and firstTimeUser false opens it, while
				// firstTimeUser true skips it.
				if (!_hasSetInitialDeck && !_firstTimeUser)
				{
					GameObject dialog = CogWindowController.Instance.OpenWindow("Menus/Dialogs/PickFaction", true, true);
					CogPickFaction factionCtrl = dialog.GetComponent<CogPickFaction>();
					// Tells the picker that login has already finished for this session.
					factionCtrl.UserAlreadyLoggedIn = true;
				}
			}
			else
			{
				string errorMessage = (string)notificationData["error"];
				CogWindowController.Instance.DisplayOKDialog("Unable to Log In", errorMessage);
				CogNotificationController.Instance.SendNotification("cogUserLoggedOut");
			}
		}
		
        public static string GetLastLoginUsername()
        {
            // Reads the saved "cogUsername" through CogUtil, so it works before any login in this
            // run.
            return CogUtil.ReadSaveDataString("cogUsername");
        }

        public static string GetUsername()
        {
            // Null when no player has been logged in.
            if(CogPlayerController.Instance.Player == null)
                return null;
            return CogPlayerController.Instance.Player.Username;
        }

        public static bool HasLoggedInBefore()
        {
            // True once a "cogUsername" pref key exists, whether or not a session is active now.
            return PlayerPrefs.HasKey("cogUsername");
        }

        public static bool IsLoggedIn()
        {
            // Needs a player, a username and a saved "cogPassword"; AuthenticateResponseHandler
            // deletes that key on some failures, which turns this false.
            return CogPlayerController.Instance.Player != null && 
			CogPlayerController.Instance.Player.Username != null &&
			PlayerPrefs.HasKey("cogPassword");
        }

        public static CogPlayerData GetPlayer()
        {
            return CogPlayerController.Instance.Player;
        }
	}
}
