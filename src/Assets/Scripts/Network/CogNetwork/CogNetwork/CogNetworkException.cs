/*
 * Defines the exceptions for network failures; each one keeps the CogMessage that was being
 * handled, and the four subclasses add no state of their own, so only their type tells the failure
 * kind apart.
 */
using System;
using UnityEngine;

namespace CogNetwork
{
	public class CogNetworkException : Exception
	{
		/// <summary>
		/// Protected with no public accessor, so only subclasses can read the failing message.
		/// </summary>
		protected CogMessage msg;
		
        public CogNetworkException(CogMessage msg)
		{
			this.msg = msg;
		}
	}
	
	public class EndpointNotFoundException : CogNetworkException
	{
        public EndpointNotFoundException(CogMessage msg) : base(msg){ }
    }
	
	public class HttpDisconnectedException : CogNetworkException
	{
        public HttpDisconnectedException(CogMessage msg) : base(msg){ }
    }
	
	public class HttpTimeoutException : CogNetworkException
	{
        public HttpTimeoutException(CogMessage msg) : base(msg){ }
    }
	
	public class NoHandlerException : CogNetworkException
	{
        public NoHandlerException(CogMessage msg) : base(msg){ }
    }
}
