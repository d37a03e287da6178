using System;
using UnityEngine;

[Serializable]
public class CogLevelData : CogData, IComparable<CogLevelData>
{
    //used mostly for reference
    public int Number = 0;

    // Used with LocalizationService to get title and goal
    public string TitleKey;

    public string ScenarioFolder;
    public string ScenarioName;

    //What campaign is the level a part of
    public int CampaignId = 0;
    public string GoalKey;

    //Set in the inspector and used to reference the image within an atlas
    public string AvatarId;

    public LocalizationSettings.LanguageFiles TextFile = LocalizationSettings.LanguageFiles.Tutorial;

    public CogLevelData()
    {

    }

    public string GetFullScenarioPath()
    {
        return ScenarioFolder + "/" + ScenarioName;
    }

    public virtual int CompareTo(CogLevelData data)
    {
        return Number.CompareTo(data.Number);
    }
}
