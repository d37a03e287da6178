using System;
using UnityEngine;

namespace CogNetwork
{
	public abstract class CogMessage
	{
		protected int attempt {get; set; }
		protected string service;
		protected int requestId;

		public CogMessage()
		{
			attempt = 0;
		}

		public WWWForm GetForm()
		{
			WWWForm form = new WWWForm();

			// Encode JSON data into the form
			string json = CogUtil.Encode(this);
			form.AddField("message", json);
			return form;
		}

		// Attempt to create a Handler that is appropriate for this Request.
		// If we can't find a Handler, return an instance of our built-in GenericErrorHandler class.
		public virtual CogHandler GetHandler(HTTP.Response response)
		{
			try
			{
				// SomeConcreteRequest => SomeConcreteResponseHandler
				string handlerName = GetType().Name.Replace("Request", "ResponseHandler");
				Type type = System.Type.GetType("CogNetwork." + handlerName, true);
				object obj = Activator.CreateInstance(type);
				return obj as CogHandler;
			}
			catch (Exception e)
			{
				Debug.LogWarning("Couldn't get handler for " + GetType().Name);
				Debug.LogException(e);
			}
			return new GenericErrorHandler();
		}

		public virtual string GetService()
		{
			return service;
		}

		public int makeAttempt()
		{
			return ++attempt;
		}

		public int GetAttempt()
		{
			return attempt;
		}
	}
}
