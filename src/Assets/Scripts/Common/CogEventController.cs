/*
 * Sends analytics events to the server as SubmitEventRequest messages and guards one-time
 * milestones. Timed events record a start time and report the elapsed seconds when stopped. Local
 * milestones are sent once per local save, with the flag stored in the client's save data. Player
 * milestones are cached, then the server is asked for a stored value under the same key, and
 * OnGetValue sends the cached event and writes "completed" back only when that value is empty. The
 * milestone caches are created in OnLogin, so player milestones depend on "cogUserLoggedIn" having
 * been received.
 */
using UnityEngine;
using System.Collections.Generic;
using CogNetwork;
using CogNetwork.AnalyticsService;
using CogNetwork.AccountService;

public class CogEventController : CogMonoBehaviour
{
	private static CogEventController instance;
	
	/// <summary>
	/// Start time of each running timed event, by name.
	/// </summary>
	private Dictionary<string, float> _eventTimes;
	/// <summary>
	/// Player milestone requests waiting for the server's stored value, keyed by "Player.Progress."
	/// plus the event name.
	/// </summary>
	private Dictionary<string, SubmitEventRequest> _cacheOfPlayerMilestoneEventRequests;
	/// <summary>
	/// Milestone keys already known to be completed in this session.
	/// </summary>
	private Dictionary<string, string> _cacheOfServerPrefValues;
	
	public static CogEventController Instance
	{
		get
		{
			return instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// instance is set before the milestone below, which calls through Instance.
		instance = this;
		
		DontDestroyOnLoad(this);
		
		_eventTimes = new Dictionary<string, float>();
		
		Instance.DispatchLocalMilestone("LoadedGame", null, null, null, null);

		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogUserLoggedIn", OnLogin );
		CogNotificationController.Instance.AddListenerForNotificationWithResponder( this, "cogGetValue", OnGetValue );

	}
	
	private void OnGetValue(Dictionary<string,object> notificationData) {
		
		bool success = (bool)notificationData["success"];
		if(success)
		{
			Dictionary<string, string> keyValues = (Dictionary<string, string>)notificationData["keyValues"];
			foreach(KeyValuePair<string,string> keyValue in keyValues) {
				// Acts only on keys the server has no value for and that were not already marked
				// completed; keys with a stored value stay in the pending cache, so
				// DispatchPlayerMilestone keeps skipping them.
				if(string.IsNullOrEmpty(keyValue.Value) && !string.IsNullOrEmpty(keyValue.Key) && !_cacheOfServerPrefValues.ContainsKey(keyValue.Key)) {
					//player doesn't have this pref, so we need to send it (if it has been saved)
					if(_cacheOfPlayerMilestoneEventRequests.ContainsKey(keyValue.Key)) {
						SubmitEventRequest submitEventRequest = _cacheOfPlayerMilestoneEventRequests[keyValue.Key];
						if(submitEventRequest != null) {
							Debug.Log("[MG] Send Custom Event!  " + keyValue.Key);
							CogNetworkController.Instance.Send(submitEventRequest);
							// The key is recorded as completed locally and on the server, so the
							// event is not sent again in this session or after a later login.
							_cacheOfServerPrefValues.Add(keyValue.Key, "completed");
							
							// Set the server-side bit
							SetValuesRequest setValues = new SetValuesRequest();
							Dictionary<string, string> values = new Dictionary<string, string>();
							values.Add(keyValue.Key, "completed");
							setValues.keyValues = values;
							CogNetworkController.Instance.Send(setValues);
						}
						_cacheOfPlayerMilestoneEventRequests.Remove(keyValue.Key);
					}
				}
			}
		}
	}
	
	private void OnLogin (Dictionary<string,object> notificationData )
	{
		// Replacing both caches at login discards pending and completed milestones from the
		// previous user.
		_cacheOfPlayerMilestoneEventRequests = new Dictionary<string, SubmitEventRequest>();
		_cacheOfServerPrefValues = new Dictionary<string, string>();
	}
	
	public void StartTimedEvent(string eventName)
	{
		float t = Time.time;
		
		// Starting an event that is already running restarts its timer.
		if(!_eventTimes.ContainsKey(eventName)) {
			_eventTimes.Add(eventName, t);
		} else {
			_eventTimes[eventName] = t;
		}
	}
	
	public void StopTimedEvent(string eventTypeName, string s1 = null, string s2 = null, string s3 = null, string dataText = null, params long?[] dataLongs)
	{
		float t = Time.time;
		if(_eventTimes.ContainsKey(eventTypeName)) {
			float startTime = _eventTimes[eventTypeName];
			// Elapsed seconds are truncated, e.g. a start at 12.4 and a stop at 15.9 gives 3.
			long resultTime = (long) (t-startTime);
			
			SubmitEventRequest req = new SubmitEventRequest ();

			// A null s3 defaults to the platform name and a null dataText to the page URL, as in
			// CreateEventRequest.
			if (s3 == null) {
				s3 = Application.platform.ToString();
			}
			
			if (dataText == null) {
				dataText = Application.absoluteURL;
			}
			
			req.eventTypeName = eventTypeName;
			if (dataText != null) req.dataText = dataText;
			if (s1 != null) req.dataString1 = s1;
			if (s2 != null) req.dataString2 = s2;
			if (s3 != null) req.dataString3 = s3;
			// The elapsed time takes dataLong1, so the caller's extra values shift to dataLong2
			// and dataLong3 and any beyond two are dropped.
			req.dataLong1 = resultTime;
			if (dataLongs.Length > 0) req.dataLong2 = dataLongs[0];
			if (dataLongs.Length > 1) req.dataLong3 = dataLongs[1];

			Debug.LogWarning("[CUSTOM TIMED EVENT]  "+req+", "+eventTypeName+", "+s1+", "+s2+", "+s3+", "+dataText+", "+req.dataLong1+", "+req.dataLong2+", "+req.dataLong3);
			
			CogNetworkController.Instance.Send (req);

			// Removing the entry means a second stop without a new start logs an error and sends
			// nothing.
			_eventTimes.Remove(eventTypeName);
		} else {
			Debug.LogError("[MG] Tried to stop event, but event was never started: " + eventTypeName);
		}
	}
	
	public void DispatchLocalMilestone(string eventTypeName, string s1 = null, string s2 = null, string s3 = null, string dataText = null, params long?[] dataLongs) {
		//we use the client's data for local milestones to avoid server return lag times
		string savedLocalValue = CogUtil.ReadSaveDataString("Player.Progress."+eventTypeName);
		// An empty saved value means the milestone was never sent from this client; writing
		// "completed" afterwards stops it being sent again.
		if(string.IsNullOrEmpty(savedLocalValue)) {
			DispatchEvent("Player.Progress."+eventTypeName, s1, s2, s3, dataText, dataLongs);
			CogUtil.WriteSaveDataString("Player.Progress."+eventTypeName, "completed");
		}
	}
	
	public void DispatchPlayerMilestone(string eventTypeName, string s1 = null, string s2 = null, string s3 = null, string dataText = null, params long?[] dataLongs)
	{
		string cacheName = "Player.Progress."+eventTypeName;
		// Skips milestones already waiting on the server or already completed in this session.
		if(_cacheOfPlayerMilestoneEventRequests.ContainsKey(cacheName) || _cacheOfServerPrefValues.ContainsKey(cacheName))
			return;
		
		SubmitEventRequest req = CreateEventRequest(cacheName, s1, s2, s3, dataText, dataLongs);
		
		Debug.LogWarning("[MG] adding: " + cacheName + " with " + req);
		// The request is held until OnGetValue learns whether the server already has the key.
		_cacheOfPlayerMilestoneEventRequests.Add(cacheName, req);
		
		GetValuesRequest valuesRequest = new GetValuesRequest ();
		List<string> keys = new List<string>();
		keys.Add(cacheName);
		valuesRequest.keys = keys;
		CogNetworkController.Instance.Send (valuesRequest);
	}
	
	public SubmitEventRequest CreateEventRequest(string eventTypeName, string s1 = null, string s2 = null, string s3 = null, string dataText = null, params long?[] dataLongs) {
		SubmitEventRequest req = new SubmitEventRequest ();

		req.eventTypeName = eventTypeName;
		
		if (s3 == null) {
			s3 = Application.platform.ToString();
		}
		
		if (dataText == null) {
			dataText = Application.absoluteURL;
		}
		
		if (dataText != null) req.dataText = dataText;
		if (s1 != null) req.dataString1 = s1;
		if (s2 != null) req.dataString2 = s2;
		if (s3 != null) req.dataString3 = s3;
		// Values fill dataLong1 to dataLong3 in order; extra values are ignored.
		if (dataLongs.Length > 0) req.dataLong1 = dataLongs[0];
		if (dataLongs.Length > 1) req.dataLong2 = dataLongs[1];
		if (dataLongs.Length > 2) req.dataLong3 = dataLongs[2];
		
		return req;
	}
	
	public void DispatchEvent(string eventTypeName, string s1 = null, string s2 = null, string s3 = null, string dataText = null, params long?[] dataLongs)
	{
		SubmitEventRequest req = CreateEventRequest(eventTypeName, s1, s2, s3, dataText, dataLongs);

		Debug.LogWarning("[CUSTOM EVENT]  "+req+", "+eventTypeName+", "+s1+", "+s2+", "+s3+", "+dataText+", "+req.dataLong1+", "+req.dataLong2+", "+req.dataLong3);
		
		CogNetworkController.Instance.Send (req);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogGetValue", OnGetValue );		
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder( this, "cogUserLoggedIn", OnLogin );
	}
}
