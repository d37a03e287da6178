/*
 * Sends CogMessage objects to the server as HTTP form posts from a singleton that survives scene
 * loads, and routes each response to a handler the message supplies. Send counts an attempt and
 * starts the HTTPRequest coroutine, which polls until the request finishes and then calls Receive.
 * When Receive catches a CogNetworkException, it resends through Send while the message has fewer
 * than MAX_ATTEMPTS attempts; otherwise it logs the exception and stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CogNetwork.Shared;

namespace CogNetwork
{
	public class CogNetworkController : CogMonoBehaviour
	{
		/// <summary>
		/// makeAttempt counts attempts from 1 before each post, so the check attempt &lt; 3 allows
		/// a first send and then two resends.
		/// </summary>
		public static readonly short MAX_ATTEMPTS = 3;
		public bool debug = true;

		private static CogNetworkController instance;
		private bool _allowSend = true;

		protected override void Awake()
		{
			instance = this;
			DontDestroyOnLoad(this);
		}

		public static CogNetworkController Instance
		{
			get
			{
				return instance;
			}
		}

		public string GetServer()
		{
			// The base URL comes from the COG_SERVER_URL environment variable when that is set;
			// the service name is appended directly, so the value needs a trailing slash.
			return Environment.GetEnvironmentVariable("COG_SERVER_URL") ?? "https://game.example/";
		}

		public void Send(CogMessage msg)
		{
			Send(msg, false);
		}
		
		public void Send(CogMessage msg, bool longPoll)
		{
			// Once OnDestroy has run or the application is quitting, messages are dropped with a
			// warning, not queued.
			if(!_allowSend || _quitting)
			{
				Debug.LogWarning("Not sending message because application is quitting");
				return;
			}
			// The attempt is counted before the coroutine starts, so the first pass through
			// Receive sees 1.
			msg.makeAttempt();
			StartCoroutine(HTTPRequest(msg, longPoll));
		}

		private string GetEndpoint(CogMessage msg, bool longPoll)
		{
			string path = GetServer() + msg.GetService();
			if (longPoll)
			{
				// Long polling is requested only through this query flag.
				path += "?poll=1";
			}
			return path;
		}

		public IEnumerator HTTPRequest(CogMessage msg, bool longPoll)
		{
			if (_quitting)
			{
				yield break;
			}

			HTTP.Request request = new HTTP.Request(GetEndpoint(msg, longPoll), msg.GetForm());
			if (debug)
			{
				Debug.Log(">>>>>>>>>> sending (" + msg + ")x" + msg.GetAttempt() + ": " + GetEndpoint(msg, longPoll) + " [" + CogUtil.Encode(msg) + "]");
			}
			// Every request carries the current session token as its Authorization header.
			request.SetHeader("Authorization", CogSession.Instance.Token);
			request.Send();
			while (!request.isDone)
			{
				yield return new WaitForSeconds(0.25f);
			}
			// Short wait before handling a null response
			if (object.ReferenceEquals(request.response, null))
			{
				// A missing response waits two more seconds, which spaces out the resend that
				// Receive may trigger.
				yield return new WaitForSeconds(2f);
			}
			Receive(request.response, msg);
		}

		public void Receive(HTTP.Response response, CogMessage msg)
		{
			try
			{
				if (object.ReferenceEquals(response, null))
				{
					if (msg.GetAttempt() < MAX_ATTEMPTS)
					{
						throw new CogNetworkException(msg);
					}
					// On the last attempt, a missing response is replaced by one with status 106,
					// so the handler still runs and a failed Process raises
					// HttpDisconnectedException.
					response = new HTTP.Response(null);
					response.status = 106;
				}
				
				CogHandler handler = msg.GetHandler(response);
				if (handler == null)
				{
					throw new NoHandlerException(msg);
				}
				if (!handler.Process(msg, response))
				{
					// When Process fails, only statuses 404, 408 and 106 raise an exception; any
					// other status is left to the handler.
					if (response.status == 404)
					{
						throw new EndpointNotFoundException(msg);
					}
					else if (response.status == 408)
					{
						throw new HttpTimeoutException(msg);
					}
					else if (response.status == 106)
					{
						throw new HttpDisconnectedException(msg);
					}
				}
			}
			catch (NoHandlerException nhe)
			{
				Debug.LogError(nhe);
			}
			catch (CogNetworkException cne)
			{
				// Resending through Send increments the attempt and starts a fresh coroutine; the
				// return skips the error log.
				if (msg.GetAttempt() < MAX_ATTEMPTS)
				{
					Send(msg);
					return;
				}
				Debug.LogError(cne);

			}
			catch (Exception e)
			{
				Debug.LogError("Uncaught exception in NetworkController: " + e.Message);
				Debug.LogException(e);
				throw e;
			}
		}

		protected override void OnDestroy()
		{
			// Blocks any later Send once this controller is destroyed.
			_allowSend = false;
			base.OnDestroy();
		}

		protected override void OnApplicationQuit()
		{
			CogPlayerController.Instance.EndSession();
			base.OnApplicationQuit();
		}
	}
}
