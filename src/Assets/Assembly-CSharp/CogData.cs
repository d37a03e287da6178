/*
 * Base asset for card data, holding the card id, a revision, and a lazily localized display name.
 * Setting Revision calls RevisionUpdated, which subclasses extend to reload their own texts.
 * SetRevisionWithoutRefresh changes the value without any reload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CogData : ScriptableObject
{
	[HideInInspector]
	public string CardID;
	[HideInInspector]
	public int id;
	private List<long> _contentTypeIds;
	/// <summary>
	/// Starts at -1 until a revision is set.
	/// </summary>
	protected int _revision = -1;
	protected string _displayName = "unknown";

	public int Revision
	{
		get
		{
			return this._revision;
		}
		set
		{
			this._revision = value;
			this.RevisionUpdated();
		}
	}

	public void SetRevisionWithoutRefresh(int value)
	{
		this._revision = value;
	}

	public virtual LocalizationSettings.LanguageFiles NameLocalizationFilePath
	{
		get
		{
			return LocalizationSettings.LanguageFiles.CardNames;
		}
	}

	public string DisplayName
	{
		get
		{
			// The first read loads the name if nothing has been set yet.
			if (this._displayName == "unknown")
			{
				this.UpdateDisplayName();
			}
			return this._displayName;
		}
		set
		{
			this._displayName = value;
		}
	}

	protected virtual void RevisionUpdated()
	{
		this.UpdateDisplayName();
	}

	public virtual void UpdateDisplayName()
	{
		// An empty CardID skips the lookup and keeps the current name.
		if (!string.IsNullOrEmpty(this.CardID))
		{
			// Unlike the card texts, this result is stored even when it is null.
			this._displayName = Localization.GetLocalizedString(this.NameLocalizationFilePath, this.CardID, this.Revision, new object[0]);
		}
	}

	public void SetContentTypeIds(List<long> contentTypeIds)
	{
		// Keeps the caller's list by reference, not a copy.
		this._contentTypeIds = contentTypeIds;
	}

	public List<long> GetContentTypeIds()
	{
		return this._contentTypeIds;
	}
}
