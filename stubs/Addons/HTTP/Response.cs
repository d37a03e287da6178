// Stand-in for UnityHTTP's HTTP.Response: status, reason phrase and body text of an answer.
namespace HTTP
{
	public class Response
	{
		public int status;
		public string message;
		public string Text = "";

		public Response(Request request)
		{
		}
	}
}
