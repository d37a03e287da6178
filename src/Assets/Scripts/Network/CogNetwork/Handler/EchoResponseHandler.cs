/*
 * Logs the status and body of an echo reply and always reports it as handled, whatever the status.
 */
using UnityEngine;

namespace CogNetwork
{
public class EchoResponseHandler : CogHandler
{
	public override bool Process (CogMessage msg, HTTP.Response response)
	{
        Debug.Log("ECHO RESPONSE " + response.status);
        Debug.Log(response.Text);
        return true;
    }
}
}
