/*
 * Packs the error code and its text into a dictionary under keys "code" and "message", then
 * broadcasts it as "cogChatError".
 */
using System.Collections.Generic;

public class CogInboundError : CogChatServerMessage
{
	public int code;
	public string message;

	public CogInboundError() : base() { }

	public override void HandleMessage()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["code"] = code;
		data["message"] = message;
		CogNotificationController.Instance.SendNotification("cogChatError", data);
	}
}
