// Server protocol classes of the notification service (CogNetwork.NotificationService), written from their callers and handlers.
using System.Collections.Generic;
using CogNetwork.Shared;

namespace CogNetwork.NotificationService
{
public class GetNotificationsRequest : CogMessage
{
    public GetNotificationsRequest()
    {
        service = "ns/get-notifications";
    }
}


public class CheckNotificationsResponse
{
    public int count;
    public CheckNotificationsResponse()
    {
        // empty constructor
    }
}

public class GetNotificationsResponse
{
    public List<Notification> notifications;
    public GetNotificationsResponse()
    {
        // empty constructor
    }
}
}
