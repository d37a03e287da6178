using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Localized strings: a language file holds one "key=value" line a string ("\n" for a line break, "#" starts a comment);
/// {0}, {1} ... in a value take the parameters. A missing key gives the key itself; looked up with a revision (the
/// content's names and descriptions), it gives "unknown", as CogAbilityData and the other data classes test.
/// </summary>
public static class Localization
{
	private static Dictionary<LocalizationSettings.LanguageFiles, Dictionary<string, string>> _files = new Dictionary<LocalizationSettings.LanguageFiles, Dictionary<string, string>>();

	public static string GetLocalizedString(LocalizationSettings.LanguageFiles file, string key, params object[] parameters)
	{
		string text;
		if (key == null || !GetFile(file).TryGetValue(key, out text))
		{
			text = key;
		}
		return ParseParameters(text, parameters);
	}

	public static string GetLocalizedString(LocalizationSettings.LanguageFiles file, string key, int revision, params object[] parameters)
	{
		string text;
		return key != null && GetFile(file).TryGetValue(key, out text) ? ParseParameters(text, parameters) : "unknown";
	}

	public static string GetTokenForString(LocalizationSettings.LanguageFiles file, string text)
	{
		foreach (KeyValuePair<string, string> entry in GetFile(file))
		{
			if (entry.Value == text)
			{
				return entry.Key;
			}
		}
		return null;
	}

	public static string ParseParameters(string text, object[] parameters)
	{
		if (text == null || parameters == null)
		{
			return text;
		}
		for (int i = 0; i < parameters.Length; i++)
		{
			text = text.Replace("{" + i + "}", parameters[i] == null ? string.Empty : parameters[i].ToString());
		}
		return text;
	}

	private static Dictionary<string, string> GetFile(LocalizationSettings.LanguageFiles file)
	{
		Dictionary<string, string> strings;
		if (_files.TryGetValue(file, out strings))
		{
			return strings;
		}

		strings = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Localization/" + file) as TextAsset;
		if (asset != null)
		{
			foreach (string line in asset.text.Split('\n'))
			{
				int split = line.IndexOf('=');
				if (split > 0 && !line.StartsWith("#"))
				{
					strings[line.Substring(0, split).Trim()] = line.Substring(split + 1).TrimEnd('\r').Replace("\\n", "\n");
				}
			}
		}
		else
		{
			Debug.LogWarning("[WARN] No language file: Localization/" + file);
		}
		_files[file] = strings;
		return strings;
	}
}
