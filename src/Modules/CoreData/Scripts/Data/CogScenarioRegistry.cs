using System;
using UnityEngine;

[Serializable]
public class CogScenarioRegistry : ScriptableObject
{
    //sorted by this value (from earliest to latest)
    public int Number = 0;

    // Used with LocalizationService to get title and description
    public string TitleKey;
    public string DescriptionKey;

    public string[] ScenarioData;

    public LocalizationSettings.LanguageFiles TextFile = LocalizationSettings.LanguageFiles.Campaigns;

    public string DataFolder = "Data/Tutorials/";
}
