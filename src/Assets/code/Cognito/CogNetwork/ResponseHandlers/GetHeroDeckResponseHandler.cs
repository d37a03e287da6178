using UnityEngine;

namespace CogNetwork
{
	public class GetHeroDeckResponseHandler : GetDeckResponseHandler
	{
		public GetHeroDeckResponseHandler()
		{
		}
	}
}
