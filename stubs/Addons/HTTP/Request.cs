// Stand-in for UnityHTTP's HTTP.Request: a form POST sent in the background with .NET's HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Request
	{
		private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
		private readonly string _url;
		private readonly WWWForm _form;
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
		private volatile bool _isDone;

		public Response response;

		public Request(string url, WWWForm form)
		{
			_url = url;
			_form = form;
		}

		public bool isDone
		{
			get { return _isDone; }
		}

		public void SetHeader(string name, string value)
		{
			_headers[name] = value;
		}

		// Starts the request and returns at once; isDone turns true when it ends, with response null if it failed.
		public void Send()
		{
			Task.Run(SendAsync);
		}

		private async Task SendAsync()
		{
			try
			{
				// Every request goes out as a POST with the form bytes as its body, while
				// UnityHTTP's Request takes its method as a constructor argument.
				HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, _url);
				message.Content = new ByteArrayContent(_form.data);
				foreach (KeyValuePair<string, string> header in _form.headers)
				{
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				foreach (KeyValuePair<string, string> header in _headers)
				{
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				using (HttpResponseMessage answer = await Client.SendAsync(message))
				{
					Response result = new Response(this);
					result.status = (int)answer.StatusCode;
					result.message = answer.ReasonPhrase;
					result.Text = await answer.Content.ReadAsStringAsync();
					response = result;
				}
			}
			catch (Exception e)
			{
				Debug.Log("HTTP request to " + _url + " failed: " + e.Message);
			}
			_isDone = true;
		}
	}
}
