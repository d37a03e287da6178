using System;
using UnityEngine;

[Serializable]
public class CogMapData : CogData
{
    public override LocalizationSettings.LanguageFiles NameLocalizationFilePath
    {
        get { return LocalizationSettings.LanguageFiles.MapNames; }
    }

    [Serializable]
    public class LocationData // used by both spawn and resource points
    {
        public Vector2 location;
        public InitialOwner initialOwner = InitialOwner.None;
    }

    public enum InitialOwner // here since its also used to determine the initial ownership of spawn points
    {
        None,
        Player1,
        Player2
    }

    public LocationData[] SpawnPoints;
    public LocationData[] MineLocations;
    public Vector2 HeroSpawnPointP1 = new Vector2(2, 4);
    public Vector2 HeroSpawnPointP2 = new Vector2(11, 7);
    public Vector2[] ShrineLocationsP1;
    public Vector2[] ShrineLocationsP2;
}
