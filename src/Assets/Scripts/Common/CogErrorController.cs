/*
 * Listens to Unity's log output and reports each exception as an "Error.Exception" analytics event
 * through CogEventController, tagged with the current game id and turn when those managers exist.
 * Reporting stops once exceptions whose stack trace begins with the CogNetwork prefix reach
 * MaxServerErrorsUntilDisable, or once FailedToSubmitToServer has been called
 * MaxSendEventErrorsUntilDisable times; a "cogUserLoggedIn" notification resets both counters.
 * With ShowDebugging set, each exception is also logged into the public lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogErrorController : CogMonoBehaviour {
	
	private static CogErrorController instance;
	
	private int _failedSubmissionsToServer = 0;
	private int _serverErrors = 0;
		
	public bool ShowDebugging = false;
	
	public int MaxServerErrorsUntilDisable = 10;
	public int MaxSendEventErrorsUntilDisable = 5;
	
	/// <summary>
	/// While ShowDebugging is on, each exception adds one entry to each of these four lists, so
	/// equal indexes refer to the same exception.
	/// </summary>
	public List<string> ErrorMessages = new List<string>();
	public List<string> SuspectClass = new List<string>();
	public List<string> FullStackTrace = new List<string>();
	public List<bool> SentCustomEvent = new List<bool>();

	#region MonoBehaviour
	
	protected override void Awake()
	{
		base.Awake();
		instance = this;
		
		DontDestroyOnLoad(this);
		
		// Unity passes the log message as condition and the stack trace as msg; ErrorLogger reads
		// both.
		UnityEngine.Application.RegisterLogCallback(ErrorLogger);
		
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogUserLoggedIn", OnLogin );
	}
	
	#endregion
	
	public void FailedToSubmitToServer()
	{
		Debug.LogError("[MG] Failed to submit to server");
		++_failedSubmissionsToServer;
	}
	
	/// <summary>
	/// Only exceptions are handled; other log types are ignored.
	/// </summary>
	private void ErrorLogger(string condition, string msg, LogType type) {
		if(type == LogType.Exception) {
			
			string suspectedClassBeingUsedLocation = null;
			string suspectedClassBeingUsed = null;
			
			if(ShowDebugging) {
				ErrorMessages.Add(condition);
				FullStackTrace.Add(msg);
			}
			
			int firstSpaceLocation = msg.IndexOf(" ");
			if(firstSpaceLocation > -1) {
				// The text before the first space of the stack trace is reported as the suspected
				// class.
				suspectedClassBeingUsed = msg.Substring(0, firstSpaceLocation);
				if(ShowDebugging) {
					SuspectClass.Add(suspectedClassBeingUsed);
				}
			} else if(ShowDebugging) {
				SuspectClass.Add(string.Empty);
			}
			
			int classLocationIdx = msg.IndexOf(".");
			if(classLocationIdx > -1) {
				// Counts only exceptions whose stack trace text before the first dot is exactly
				// "CogNetwork"; from the tenth such exception with default settings, nothing more
				// is sent until the next login.
				suspectedClassBeingUsedLocation = msg.Substring(0, classLocationIdx); //get full class prefix (probably in different namespace)
				if(suspectedClassBeingUsedLocation == "CogNetwork") {
					_serverErrors++;
					if(_serverErrors >= MaxServerErrorsUntilDisable) {
						//don't submit knowledge of error anymore
						if(ShowDebugging) {
							SentCustomEvent.Add(false);
						}
						return;
					}
				}
			}
			
			// With default settings, five failed submissions stop all reporting until the next
			// login.
			if(_failedSubmissionsToServer >= MaxSendEventErrorsUntilDisable) {
				if(ShowDebugging) {
					SentCustomEvent.Add(false);
				}
				return;
			} else {
				if(ShowDebugging) {
					SentCustomEvent.Add(true);
				}
			}
			
			// -1 marks a missing game or phase controller in the event.
			long gameId = -1;
			int turn = -1;
			
			if(CogGameManager.Instance != null) {
				gameId = CogGameManager.Instance.GameId;
			}
			
			if(CogGamePhaseController.Instance != null) {
				turn = CogGamePhaseController.Instance.Turn;
			}
			
			CogEventController.Instance.DispatchEvent("Error.Exception", condition, suspectedClassBeingUsed, null, msg, gameId, turn);
		}
	}
	
	private void OnLogin (Dictionary<string,object> notificationData )
	{
		_failedSubmissionsToServer = 0;
		_serverErrors = 0;
	}
	
	
	public static CogErrorController Instance
	{
		get
		{
			return instance;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogUserLoggedIn", OnLogin );
	}
}
