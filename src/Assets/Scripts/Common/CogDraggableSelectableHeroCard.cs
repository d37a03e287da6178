/*
 * Orders hero cards in a sorted card list by a score built from three parts: an owned/unowned bias
 * in the hundreds, a faction rank in the tens and a hero rank in the units. CompareTo returns the
 * difference between the two scores. The bias comes from ShowOwnedFirst or ShowUnownedFirst, so
 * one of them must be called on each card before sorting.
 */
using UnityEngine;


public class CogDraggableSelectableHeroCard : CogDraggableSelectableCard
{
    /// <summary>
    /// Sign of the hundreds term in the sort score: -1 moves the card earlier and 1 moves it later.
    /// As an int field it starts at zero until one of the Show methods sets it.
    /// </summary>
    public int ownedBias;

    public void ShowOwnedFirst(bool owned)
    {
        ownedBias = owned ? -1 : 1;
    }

    public void ShowUnownedFirst(bool owned)
    {
        ownedBias = owned ? 1 : -1;
    }

    /// <summary>
    /// Faction and hero ranks together give 11 to 55, so any difference in bias (at least 100)
    /// outweighs them. Example: an owned "daggan_hammerhold" Stonehold card with owned-first bias
    /// scores -100+10+1 = -89. An unowned Embercult card with an unlisted ID scores 100+30+5 = 135,
    /// so the result is negative and the first card sorts earlier.
    /// </summary>
    public override int CompareTo(CogDraggableObject obj)
    {
        // make sure the object is correct type
        if (!(obj is CogDraggableSelectableHeroCard))
        {
            // Returning -1 sorts this hero card ahead of any object of another type.
            return -1;
        }

        CogCardInstance myInstance = this.MyInstance;
        CogDraggableSelectableHeroCard otherCard = (CogDraggableSelectableHeroCard)obj;
        CogCardInstance otherInstance = otherCard.MyInstance;

        int myScore = this.ownedBias * 100;
        myScore += FactionPosition(myInstance.CardData.Faction) * 10;
        myScore += HeroPosition(myInstance.CardID);

        int otherScore = otherCard.ownedBias * 100;
        otherScore += FactionPosition(otherInstance.CardData.Faction) * 10;
        otherScore += HeroPosition(otherInstance.CardID);

        return myScore - otherScore;
    }

    
    /// <summary>
    /// Any faction other than the three listed ranks 5, after all of them.
    /// </summary>
    private int FactionPosition(CogConstants.Faction faction)
    {
        switch (faction)
        {
            case CogConstants.Faction.Stonehold:
                return 1;
            case CogConstants.Faction.Briarwood:
                return 2;
            case CogConstants.Faction.Embercult:
                return 3;
            default:
                return 5;
        }
    }

    /// <summary>
    /// Three ID pairs get ranks 1 and 2 in that order. Any other ID, including null, falls through
    /// to 5.
    /// </summary>
    private int HeroPosition(string name)
    {
        if (name == "daggan_hammerhold")
        {
            return 1;
        }
        else if (name == "gorin_stoneshaper")
        {
            return 2;
        }
        if (name == "declan_ravenshoe")
        {
            return 1;
        }
        else if (name == "crag_ironbark")
        {
            return 2;
        }
        if (name == "skorn_blackheart")
        {
            return 1;
        }
        else if (name == "blight_mistmantle")
        {
            return 2;
        }
        return 5;
    }
}
