/// <summary>
/// Card data that adds four deploy costs and two localized texts, a pro tip and a back story, both
/// looked up by CardID and Revision. Both texts start as the "unknown" sentinel and are fetched
/// when first read. RevisionUpdated refreshes them after the base class refreshes the display name.
/// A lookup that fails keeps the sentinel, so the next read tries again.
/// </summary>
[System.Serializable]
public class CogCardData : CogItemData
{
	public int DeployCostAmethyst;
	public int DeployCostEmerald;
	public int DeployCostGold;
	public int DeployCostNeutral;
	protected string _proTip = "unknown";

	protected string _backStory = "unknown";

	public CogCardData()
	{
	}

	public string ProTip
	{
		get
		{
			if (this._proTip == "unknown")
			{
				this.UpdateProTip();
			}
			return this._proTip;
		}
		set
		{
			this._proTip = value;
		}
	}

	public string BackStory
	{
		get
		{
			if (this._backStory == "unknown")
			{
				this.UpdateBackStory();
			}
			return this._backStory;
		}
		set
		{
			this._backStory = value;
		}
	}

	/// <summary>
	/// Sums only the three colored costs and leaves out DeployCostNeutral; amethyst 2, emerald 1,
	/// gold 0 with neutral 4 gives 3.
	/// </summary>
	public int TotalDeployCost
	{
		get
		{
			return this.DeployCostAmethyst + this.DeployCostEmerald + this.DeployCostGold;
		}
	}

	/// <summary>
	/// Reading ProTip and BackStory here can start localization lookups while the text is built.
	/// The result ends after the back story with no trailing newline.
	/// </summary>
	public override string ToString()
	{
		return string.Concat(new object[]
		{
			" cardID :",
			this.CardID,
			"\ndisplayName :",
			this.DisplayName,
			"\nfaction :",
			this.Faction,
			"\ndeployCostAmethyst :",
			this.DeployCostAmethyst,
			"\ndeployCostEmerald :",
			this.DeployCostEmerald,
			"\ndeployCostGold :",
			this.DeployCostGold,
			"\n deployCostNeutral : ",
			this.DeployCostNeutral,
			"\nproTip : ",
			this.ProTip,
			"\nbackStory : ",
			this.BackStory
		});
	}

	public LocalizationSettings.LanguageFiles ProTipLocalizationFilePath
	{
		get
		{
			return LocalizationSettings.LanguageFiles.ProTips;
		}
	}

	public LocalizationSettings.LanguageFiles BackStoryLocalizationFilePath
	{
		get
		{
			return LocalizationSettings.LanguageFiles.BackStories;
		}
	}

	protected override void RevisionUpdated()
	{
		// The base call refreshes DisplayName first, then both card texts are reloaded for the new
		// revision.
		base.RevisionUpdated();
		this.UpdateProTip();
		this.UpdateBackStory();
	}

	public void UpdateProTip()
	{
		string localizedString = Localization.GetLocalizedString(this.ProTipLocalizationFilePath, this.CardID, this.Revision, new object[0]);
		// A null result, or a result equal to CardID, counts as a missing entry and leaves the
		// current text unchanged.
		if (localizedString != null && localizedString != this.CardID)
		{
			this._proTip = localizedString;
		}
	}

	public void UpdateBackStory()
	{
		string localizedString = Localization.GetLocalizedString(this.BackStoryLocalizationFilePath, this.CardID, this.Revision, new object[0]);
		// Same missing-entry rule as the pro tip: a null result or the bare CardID is not stored.
		if (localizedString != null && localizedString != this.CardID)
		{
			this._backStory = localizedString;
		}
	}
}
