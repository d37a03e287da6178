/*
 * Scenario entry that sorts by Number and locates its scenario by folder and name.
 */
using System;
using UnityEngine;

[Serializable]
public class CogScenarioData : CogData, IComparable<CogScenarioData>
{
    public int Number = 0;

    public string TitleKey;

    public string ScenarioFolder;
    public string ScenarioName;

    public LocalizationSettings.LanguageFiles TextFile = LocalizationSettings.LanguageFiles.Tutorial;

    public CogScenarioData()
    {
    }

    /// <summary>
    /// Compares by Number only, so 2 sorts before 5 and equal Numbers compare as ties.
    /// </summary>
    public virtual int CompareTo(CogScenarioData data)
    {
        return Number.CompareTo(data.Number);
    }
}
