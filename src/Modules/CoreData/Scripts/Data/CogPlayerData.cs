using System.Collections.Generic;
using CogNetwork;
using UnityEngine;

//Here how we do are data:
//That is, NetworkSerializable Objects are never passed around our
//applications. Instead, we create, an equivalent CogData object for
// holding the same data, but in a more convenient way for our local data
// usage. While not a strict requirement, a CogData object should also
// be Serializable with Unity so that we can use its structure with our 
// inspector within the Unity editor


public class CogPlayerData : ScriptableObject
{
    // the database (not local user profile) generated id
    public long UserId;

    public string Username;

    //  Below is used during sign-up and login
    public string Password;
    public string Email;
    //

    //this is something that needs to be generated when/if we are logged in via facebook
    public string FacebookId;

    public int PlayerLevel;
    public long? avatarId;
    public CogConstants.Faction StartingFaction;

    public EFactionId favoriteFaction;
    public long? favoriteHero;

    public int Ranking = -1;

    public Dictionary<ECurrencyType, int> balances = new Dictionary<ECurrencyType, int>();

    public Dictionary<CogConstants.Faction, int> FactionExperience;
    public Dictionary<CogConstants.Faction, int> FactionLevel;
}
