/*
 * Spell card data that adds a localized description and names taken from the spell-name file.
 * Description loads on first read while it holds "unknown". RevisionUpdated reloads it after the
 * name, pro tip and back story.
 */
using System;

[Serializable]
public class CogSpellData : CogCardData
{
	[NonSerialized]
	public string EditorDescription;
	public string FilePath;
	protected string _description = "unknown";

	public string Description
	{
		get
		{
			if (this._description == "unknown")
			{
				this.UpdateDescription();
			}
			return this._description;
		}
		set
		{
			this._description = value;
		}
	}

	public override string ToString()
	{
		string baseText = base.ToString();
		// The base text ends without a newline, so "description :" follows the back story on the
		// same line.
		return baseText + "description :" + this.Description + "\nfilePath :" + this.FilePath + "\n";
	}

	public override LocalizationSettings.LanguageFiles NameLocalizationFilePath
	{
		get
		{
			return LocalizationSettings.LanguageFiles.SpellNames;
		}
	}

	public virtual LocalizationSettings.LanguageFiles DescriptionLocalizationFilePath
	{
		get
		{
			return LocalizationSettings.LanguageFiles.SpellDescriptions;
		}
	}

	protected override void RevisionUpdated()
	{
		base.RevisionUpdated();
		this.UpdateDescription();
	}

	public virtual void UpdateDescription()
	{
		// The raw localized text goes into the non-serialized EditorDescription. It is then parsed
		// together with FilePath into the displayed Description. Neither step checks for a missing
		// entry.
		this.EditorDescription = Localization.GetLocalizedString(this.DescriptionLocalizationFilePath, this.CardID, this.Revision, new object[0]);
		this._description = CogUtil.ParseDescriptionText(this.EditorDescription, this.FilePath);
	}
}
