/*
 * Base for response handlers: each subclass implements Process to consume one response for its
 * message and report success. Decode parses the response body text into a type. GetErrorMessage
 * prefers the server's own error text; otherwise it uses a localized template with {STATUS}
 * replaced by the HTTP status.
 */
using System;

namespace CogNetwork
{
	public abstract class CogHandler
	{
		public abstract bool Process(CogMessage msg, HTTP.Response response);

		protected T Decode<T>(HTTP.Response response)
		{
			T data = CogUtil.Decode<T>(response.Text);
			return data;
		}

		protected virtual string GetErrorMessage(HTTP.Response response, string localizationKey = "network.generalError")
		{

			string errorMessage = CogUtil.GetErrorMessageForResponse(response);
			if (errorMessage == null)
			{
				errorMessage = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, localizationKey).Replace("{STATUS}", "" + response.status);
			}
			return errorMessage;
		}
	}
}
