/*
 * Logs the HTTP status of a response, shows it in an OK dialog and returns true without reading
 * the body.
 */
namespace CogNetwork
{
    public class GenericErrorHandler : CogHandler
    {
        public GenericErrorHandler() : base() { }

        public override bool Process( CogMessage msg, HTTP.Response response )
        {
            UnityEngine.Debug.Log( "Generic HTTP Error!!! " + response.status );
            CogWindowController.Instance.DisplayOKDialog( "Unhandled Error", "HTTP Status: " + response.status, null, false, false );
            return true;
        }
    }
}
