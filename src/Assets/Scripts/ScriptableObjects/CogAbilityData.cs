/*
 * Ability card data whose description is localized text run through a parser with the ability's
 * file path. The description is loaded lazily: the sentinel "unknown" marks it as not built, the
 * first read fills it, and a revision update rebuilds it. Lookup failures are logged, and the
 * previous text is kept.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using CogNetwork.DeckService;

[Serializable]
public class CogAbilityData : CogData
{
    /// <summary>
    /// Raw localized text before parsing; excluded from serialization and filled by
    /// UpdateDescription.
    /// </summary>
    [NonSerialized]
    public string EditorDescription;

    public string FilePath;

    //Activated , Passive,Global triggers etc

    public bool IsActivated;

    public bool Hidden;
    public int DeployCostAP;
    public int DeployCostHeroResources;

    //unserialized
    protected string _description = "unknown";

    public string Description
    {
        get
        {
            // While the localized lookup keeps failing, every read tries again, since the sentinel
            // stays in place.
            if (_description == "unknown")
            {
                UpdateDescription();
            }
            return _description;
        }
        set { _description = value; }
    }

    #region "Conversion from data to string representation"

    public string SerializedAbility;

    #endregion "Conversion from data to string representation"

    public override string ToString()
    {
        // Reading Description here can trigger the localized lookup the first time.
        return " cardID :" + CardID +
            "\ndisplayName :" + DisplayName +
            "\ndescription :" + Description +
            "\nfilePath :" + FilePath +
            "\nisActivated :" + IsActivated +
            "\nhidden :" + Hidden + "\n";
    }

    #region Localized Data

    public override LocalizationSettings.LanguageFiles NameLocalizationFilePath
    {
        get { return LocalizationSettings.LanguageFiles.AbilityNames; }
    }

    public virtual LocalizationSettings.LanguageFiles DescriptionLocalizationFilePath
    {
        get { return LocalizationSettings.LanguageFiles.AbilityDescriptions; }
    }

    #endregion Localized Data

    protected override void RevisionUpdated()
    {
        base.RevisionUpdated();

        // A new revision can change the localized text, so the description is rebuilt right after
        // the base update.
        UpdateDescription();
    }

    public virtual void UpdateDescription()
    {
        try
        {
            string editorDescription = Localization.GetLocalizedString(DescriptionLocalizationFilePath, CardID, Revision);
            // A null or "unknown" lookup leaves the previous description and editor text
            // unchanged.
            if (editorDescription != null && editorDescription != "unknown")
            {
                EditorDescription = editorDescription;
                // The raw text is parsed with the ability's file path to produce the displayed
                // description.
                _description = CogUtil.ParseDescriptionText(EditorDescription, FilePath);
            }
        }
        catch (Exception e)
        {
            // Exceptions from lookup or parsing are only logged, so a bad entry never stops data
            // loading.
            Debug.LogException(e);
        }
    }
}
