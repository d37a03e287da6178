/*
 * Maps game enums to integer network ids through extension methods: card types get fixed ints,
 * with -1 for any unlisted type, and factions get nullable ints, with null for any unlisted
 * faction.
 */
using UnityEngine;
using static CogConstants;

namespace CogExtensions
{
    public static class CogConstantExtensions
    {
        /// <summary>
        /// The ids are not consecutive (Spell is 4, Mine is 16), so a caller cannot derive an id
        /// from the enum's order.
        /// </summary>
        public static int getNetworkId(this CardType type)
        {
            switch(type)
            {
                case (CardType.Hero):
                return 1;
                
                case CardType.Soldier:
                return 2;
                
                case CardType.Spell:
                return 4;
                
                case CardType.Enhancement:
                return 5;
                
                case CardType.Totem:
                return 6;
                
                case CardType.Component:
                return 7;
                
                case CardType.Mine:
                return 16;
                
                case CardType.AnyCard:
                return 10;

                default:
                return -1;
            }
        }
        /// <summary>
        /// Returning null instead of a sentinel int lets callers tell an unknown faction apart from
        /// a real id.
        /// </summary>
        public static int? getNetworkId(this Faction faction){
            switch(faction)
            {
                case Faction.Stonehold:
                return 1;

                case Faction.Briarwood:
                return 2;

                case Faction.Embercult:
                return 3;
                default:
                return null;
            }
        }
    }
}
