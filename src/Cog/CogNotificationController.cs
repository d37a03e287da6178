using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Notification controller. A notification controller in the observer pattern. It registers and unregisters listeners,
/// and sends notifications to said listeners with data if necessary.
/// 
/// Registered listeners are responsible for removing themselves a listener. Failing to do this can create
/// memory leaks and duplicate calls to listeners when they are recreated.
/// </summary>
public class CogNotificationController {
	/// <summary>
    /// The sorted list of responders.
	/// </summary>
	private List<CogSortableMonoBehaviour> sortedResponders;
	
    /// <summary>
    /// [string], [RespondingFunc]
    /// </summary>
    private Dictionary<object, Dictionary<string, List<RespondingFunc>>> responders;
	
    /// <summary>
    /// The singleton instance.
    /// </summary>
    static private CogNotificationController instance = null;

    /// <summary>
    /// Whether or not to ignore notification sends.
    /// </summary>
    bool IgnoreNotificationSends;

    private static UnityEngine.Object lockObject = new UnityEngine.Object();
	
	/// <summary>
	/// Returns a reference to the NotificationController singleton.
	/// </summary>
	/// <returns>Singleton instance.</returns>
	public static CogNotificationController Instance
    {
        get
        {
            // Created on first access and kept for the life of the process; no member in this
            // class clears it.
            if (instance == null)
            {
                lock (lockObject)
                {
                    instance = new CogNotificationController();
                }

            }

            return instance;
        }
    }
	
	/// <summary>
    /// Private Constructor
    /// </summary>
    private CogNotificationController()
    {
        sortedResponders = new List<CogSortableMonoBehaviour>();
        responders = new Dictionary<object,Dictionary<string,List<RespondingFunc>>>();
    }

    /// <summary>
    /// Responders respond to notifications, and provide the necessary data and logic for the listeners.
    /// </summary>
    /// <param name="notificationData"></param>
    public delegate void RespondingFunc(Dictionary<string, object> notificationData);
	
	/// <summary>
    /// Sends the notification.
	/// </summary>
    /// <param name="notification">Name of notification to send.</param>

    public void SendNotification(string notification)
    {
        // With null data, responders receive null and no NotificationKey entry is added.
        SendNotification(notification, null);
    }
	
	/// <summary>
    /// Sends the notification with a single key and value as its data.
	/// </summary>
    /// <param name="notification">Name of notification to send.</param>
    /// <param name="key">Key of the value passed with the notification.</param>
    /// <param name="val">Value passed with the notification.</param>

    public void SendNotification(string notification, string key, object val)
    {
        Dictionary<string, object> notificationData = new Dictionary<string, object>();
        // Add throws if key is null. A key of "NotificationKey" is kept as given and not replaced
        // by the notification name.
        notificationData.Add(key, val);
        SendNotification(notification, notificationData);
    }
    
	/// <summary>
    /// Sends the notification.
	/// </summary>
    /// <param name="notification">Name of notification to send.</param>
    /// <param name="notificationData">Data to be passed with notification.</param>
    public void SendNotification(string notification, Dictionary<string, object> notificationData)
    {
        // Set only by OnApplicationQuit; after that every send returns here.
        if (IgnoreNotificationSends)
        {
            return;
        }

        // Responders can read the notification name under "NotificationKey" unless the caller
        // already set it. The entry is written into the caller's own dictionary, so that
        // dictionary is changed by the send.
        if (notificationData != null && notificationData.ContainsKey("NotificationKey") == false)
        {
            notificationData.Add("NotificationKey", notification);
        }

        // Sortable responders are called first, in the order SortResponders left them, then the
        // other listeners in dictionary order.
        List<CogSortableMonoBehaviour> responders = new List<CogSortableMonoBehaviour>(this.sortedResponders);

        // Tactical note, we're making copies of these lists because an incoming responder could alter the original list,
        // thusly sending the for loop out of range when calling RespondingFunc iters.
        Dictionary<object, Dictionary<string, List<RespondingFunc>>> responders2 = new Dictionary<object, Dictionary<string, List<RespondingFunc>>>(this.responders);

        foreach (CogSortableMonoBehaviour responder in responders)
        {
            // Every level is copied (listener list, per-listener dictionary, per-notification
            // list), so a responder that adds or removes listeners mid-send does not disturb
            // enumeration. Listeners added during a send are first called on the next send, and
            // listeners removed during a send may still be called in this one.
            Dictionary<string, List<RespondingFunc>> functionsByNotification2 = new Dictionary<string, List<RespondingFunc>>(responder.notificationResponders);
            SendNotificationToDictionary(notification, notificationData, functionsByNotification: functionsByNotification2);
        }

        foreach (KeyValuePair<System.Object, Dictionary<string, List<RespondingFunc>>> item in responders2)
        {
            Dictionary<string, List<RespondingFunc>> functionsByNotification2 = new Dictionary<string, List<RespondingFunc>>(item.Value);
            SendNotificationToDictionary(notification, notificationData, functionsByNotification: functionsByNotification2);
        }
    }

    /// <summary>
    /// Calls every function registered under name, in registration order; an unknown name does
    /// nothing. An exception from a responder ends the rest of this send.
    /// </summary>
    private void SendNotificationToDictionary(string name, Dictionary<string, object> notificationData, Dictionary<string, List<RespondingFunc>> functionsByNotification)
    {
        if (functionsByNotification.ContainsKey(name))
        {
            List<RespondingFunc> respondingFns = new List<RespondingFunc>(functionsByNotification[name]);
            foreach (RespondingFunc fn in respondingFns)
            {
                fn(notificationData);
            }
        }
    }
	
    /// <summary>
    /// Add new listener with function to act as its responder, for a specified notification.
    /// </summary>
    /// <param name="newListener"></param>
    /// <param name="notification"></param>
    /// <param name="func"></param>
    public void AddListenerForNotificationWithResponder(object newListener, string notification, RespondingFunc func)
    {
        // A null listener is logged and ignored.
        if (newListener == null)
        {
            UnityEngine.Debug.LogError("[ERROR] Must past in valid object to AddListener");
            return;
        }

        // A CogSortableMonoBehaviour keeps its functions in its own notificationResponders and is
        // tracked in sortedResponders. Any other object is a key in responders, matched by its own
        // equality.
        if (newListener is CogSortableMonoBehaviour)
        {
            CogSortableMonoBehaviour sortableBehaviour = (CogSortableMonoBehaviour)newListener;

            if (!sortedResponders.Contains(sortableBehaviour))
            {
                this.sortedResponders.Add(sortableBehaviour);
            }
            AddFunctionForNotification(notification, func, sortableBehaviour.notificationResponders);
            // Re-sorts after every add, including repeated adds, using the default comparison of
            // CogSortableMonoBehaviour.
            SortResponders();
        }
        else
        {
            // Prepare the lists if we don't have them.
            if (responders.ContainsKey(newListener) == false)
            {
                responders[newListener] = new Dictionary<string, List<RespondingFunc>>();
            }

            AddFunctionForNotification(notification, func, responders[newListener]);
        }
    }
    
    public void AddFunctionForNotification(string notification, RespondingFunc func, Dictionary<string, List<RespondingFunc>> notificationsForObject)
    {
        // Prepare the list if we need it.
        if (notificationsForObject.ContainsKey(notification) == false)
        {
            notificationsForObject[notification] = new List<RespondingFunc>();
        }

        // Now add responder to the appropriate list (if they aren't already there)
        List<RespondingFunc> responders = notificationsForObject[notification];

        // Delegate equality compares method and target, so the same method on the same object is
        // stored only once per notification.
        if (responders.Contains(func) == false)
        {
            responders.Add(func);
        }
    }

    /// <summary>
    /// Removes a listener for a notification, with responder that is being removed.
    /// </summary>
    /// <param name="newListener"></param>
    /// <param name="notification"></param>
    /// <param name="func"></param>
    public void RemoveListenerForNotificationWithResponder(object newListener, string notification, RespondingFunc func)
    {
        if (newListener == null)
        {
            UnityEngine.Debug.LogError("[ERROR] Must past in valid object to RemoveListener");
            return;
        }

        if (newListener is CogSortableMonoBehaviour)
        {
            CogSortableMonoBehaviour sortableMonoBehaviour = (CogSortableMonoBehaviour)newListener;
            // The behaviour leaves sortedResponders only once its notificationResponders
            // dictionary is empty.
            if (sortedResponders.Contains(sortableMonoBehaviour) == true)
            {
                this.RemoveFunctionForNotification(notification, func, sortableMonoBehaviour.notificationResponders);
                if (sortableMonoBehaviour.notificationResponders.Count <= 0)
                {
                    this.sortedResponders.Remove(sortableMonoBehaviour);
                }
            }
        }
        else if (this.responders.ContainsKey(newListener) == true)
        {
            // Remove we can, but only if lists exists
            RemoveFunctionForNotification(notification, func, responders[newListener]);

            if (this.responders[newListener].Count <= 0)
            {
                this.responders.Remove(newListener);
            }
        }
    }
    
    public void RemoveFunctionForNotification(string notification, RespondingFunc func, Dictionary<string, List<RespondingFunc>> notificationsForObject)
    {
        if (notificationsForObject.ContainsKey(notification))
        {
            if (notificationsForObject[notification].Contains(func))
            {
                notificationsForObject[notification].Remove(func);
            }
            // Empty lists are dropped so that the callers' Count checks see a listener with no
            // notifications left as empty.
            if (notificationsForObject[notification].Count <= 0)
            {
                notificationsForObject.Remove(notification);
            }
        }
    }

    /// <summary>
    /// Sorts responders
    /// </summary>
    public void SortResponders()
	{
		this.sortedResponders.Sort();
	}

    /// <summary>
    /// Clears every registration and turns sending off with no way here to turn it back on.
    /// </summary>
    protected void OnApplicationQuit()
    {
        IgnoreNotificationSends = true;

        sortedResponders.Clear();
        responders.Clear();
    }
	
    /// <summary>
    /// Remove all responders for Script.
    /// </summary>

    /// <param name="newListener"></param>
    public void RemoveAll(object newListener)
    {
        // Only the tracking entry is removed; a CogSortableMonoBehaviour keeps its
        // notificationResponders contents. A null argument reaches ContainsKey, which throws.
        if (newListener is CogSortableMonoBehaviour)
        {
            if (sortedResponders.Contains((CogSortableMonoBehaviour)newListener) == true)
            {
                this.sortedResponders.Remove((CogSortableMonoBehaviour)newListener);
            }
        }
        else
        {
            if (this.responders.ContainsKey(newListener) == true)
            {
                this.responders.Remove(newListener);
            }
        }
    }
}
