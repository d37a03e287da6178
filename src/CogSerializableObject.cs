/*
 * Turns game objects into JSON text and back using the JsonFx writer and reader. Serialize writes
 * the instance with writer settings that each object builds once in its constructor. The static
 * Deserialize builds fresh reader settings on every call and registers
 * CogSerializableActionConverter, so a value declared as CogSerializableAction comes back as the
 * concrete action subclass named by its ActionType entry. That converter's ReadJson creates the
 * subclass, then copies matching writable properties from the parsed dictionary. Along the way it
 * rebuilds cards, card arrays, Vector2, string-to-int dictionaries and ResourceType values that
 * the reader hands over as dictionaries, arrays or strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using System.Reflection;
using Pathfinding.Serialization.JsonFx;

public class CogSerializableObject
{
    /// <summary>
    /// Kept per instance so that repeated Serialize calls reuse one settings object instead of
    /// rebuilding it.
    /// </summary>
    private JsonWriterSettings _writerSettings;

    public CogSerializableObject()
    {
        _writerSettings = new JsonWriterSettings();
        // Compact output with no indentation or line breaks.
        _writerSettings.PrettyPrint = false;
        
        // Lets Vector-typed members be written through VectorConverter rather than the default
        // object writer.
        _writerSettings.AddTypeConverter(new VectorConverter());
    }

    //this method is in the base class so that all derived classes will have it, serializing themselves into a string through the JsonWriter
    public string Serialize()
    {
        StringBuilder sb = new StringBuilder();
        JsonWriter jsonWriter = new JsonWriter(sb, _writerSettings);
        // Writes the runtime object, so members of the derived class are included, not just the
        // base type's.
        jsonWriter.Write(this);
        
        return sb.ToString();
    }
    
    //also implemented in base class, allows the conversion of a serialized string into a derived class object, deserialized by the JsonReader
    //ex. " GameState gameState = (GameState)GameState.Deserialize(jsonString, typeof(GameState)); "
    //the final conversion back to the derived type is necessary because everything in this app is derived.
    public static CogSerializableObject Deserialize (string serializedString, Type objectType)
    {
        JsonReaderSettings jsettings = new JsonReaderSettings();
        // Both converters are needed on read: VectorConverter for vectors and
        // CogSerializableActionConverter to pick the concrete action subclass.
        jsettings.AddTypeConverter(new VectorConverter());
        jsettings.AddTypeConverter(new CogSerializableActionConverter());
        
        JsonReader reader = new JsonReader(serializedString, jsettings);
        // The cast throws InvalidCastException if objectType does not derive from
        // CogSerializableObject; callers still cast the result down to objectType themselves.
        CogSerializableObject obj = (CogSerializableObject)reader.Deserialize(objectType);
        
        return obj;
    }
}

/// <summary>
/// Restores polymorphic actions: the reader alone would only build the declared base type.
/// </summary>
public class CogSerializableActionConverter : JsonConverter
{
    public CogSerializableActionConverter ()
    {
    }
    
    public override bool CanConvert (Type type)
    {
        // Exact match only, so the converter is consulted for members declared as
        // CogSerializableAction, not for values already typed as a subclass.
        return type == typeof(CogSerializableAction);
    }
    
    public override object ReadJson (Type type, Dictionary<string, object> values)
    {
        // Parsing ignores case, so "attack" and "Attack" both map to Attack; a missing ActionType
        // key or an unknown name throws.
        CogSerializableAction.CogActionType actionType = (CogSerializableAction.CogActionType)Enum.Parse(typeof(CogSerializableAction.CogActionType), values["ActionType"].ToString(), true);
        CogSerializableAction retInstance = null;
        
        switch (actionType)
        {
            case CogSerializableAction.CogActionType.Attack:
                retInstance = new CogSerializableAttackAction();
                break;
            case CogSerializableAction.CogActionType.DealCard:
                retInstance = new CogSerializableDealCardAction();
                break;
            case CogSerializableAction.CogActionType.Deploy:
                retInstance = new CogSerializableDeployAction();
                break;
            case CogSerializableAction.CogActionType.MineCollect:
                retInstance = new CogSerializableMineCollectAction();
                break;
            case CogSerializableAction.CogActionType.MineInteract:
                retInstance = new CogSerializableMineInteractAction();
                break;
            case CogSerializableAction.CogActionType.Move:
                retInstance = new CogSerializableMoveAction();
                break;
            case CogSerializableAction.CogActionType.SwitchPhase:
                retInstance = new CogSerializableSwitchPhaseAction();
                break;
            case CogSerializableAction.CogActionType.UseCard:
                retInstance = new CogSerializableUseCardAction();
                break;
            case CogSerializableAction.CogActionType.UseUnitAbility:
                retInstance = new CogSerializableUseUnitAbilityAction();
                break;
            case CogSerializableAction.CogActionType.APAction:
                retInstance = new CogSerializableAPAction();
                break;
            case CogSerializableAction.CogActionType.Mulligan:
                retInstance = new CogSerializableMulliganAction();
                break;
            case CogSerializableAction.CogActionType.SpendResource:
                retInstance = new CogSerializableSpendResourceAction();
                break;
            case CogSerializableAction.CogActionType.ResetTurn:
                retInstance = new CogSerializableResetTurnAction();
                break;
            case CogSerializableAction.CogActionType.SetDeck:
                retInstance = new CogSerializableSetDeckAction();
                break;
            case CogSerializableAction.CogActionType.CollectHeroResources:
                retInstance = new CogSerializableCollectHeroResourcesAction();
                break;
            case CogSerializableAction.CogActionType.ExtraCard:
                retInstance = new CogSerializableExtraCardAction();
                break;
            default:
                // A valid enum value with no case above still yields a plain
                // CogSerializableAction, so its subclass-only properties are not restored.
                retInstance = new CogSerializableAction();
                break;            
        }
        
       // Public properties of the concrete subclass, so subclass-only values in the dictionary can
       // be assigned; keys with no matching property are ignored and properties absent from the
       // dictionary keep their defaults.
       PropertyInfo[] properties = retInstance.GetType().GetProperties();
        //Attempt to assign known props to the result object
        foreach(PropertyInfo prop in properties) {
            if (prop.CanWrite && values.ContainsKey(prop.Name)) {
                object propVal = values[prop.Name];
                
                //if the PropertyType of our new object is CogSerializableCard, hydrate the value of that property with the deserialized values of said type
                if (prop.PropertyType == typeof(CogSerializableCard)) {
                    // The dictionary must hold both CardInstanceID as an int and CardState as a
                    // string, or the cast or lookup throws.
                    propVal = new CogSerializableCard { CardInstanceID = (int)((Dictionary<string,object>)propVal)["CardInstanceID"], CardState = (string)((Dictionary<string,object>)propVal)["CardState"] };
                }
                
                if (prop.PropertyType == typeof(CogSerializableCard[])) {
                    List<CogSerializableCard> cards = new List<CogSerializableCard>();
                    // Requires the reader to have produced a Dictionary<string, object>[]; each
                    // element becomes one card in the same order.
                    foreach (Dictionary<string, object> item in (Dictionary<string, object>[])propVal) {
                        CogSerializableCard card = new CogSerializableCard();
                        card.CardInstanceID = (int)item["CardInstanceID"];
                        card.CardState = (string)item["CardState"];
                        cards.Add(card);
                    }
                    propVal = cards.ToArray();
                }
                
                //if the PropertyType of our new object is Vector2, create a new Vector2 property from the X and Y values of our incoming Dictionary
                if (prop.PropertyType == typeof(Vector2)) {
                    // Builds the vector from the x and y entries converted through CastFloat.
                    propVal = new Vector2(CastFloat(((Dictionary<string,object>)propVal)["x"]), CastFloat(((Dictionary<string,object>)propVal)["y"]));
                }
                
                if (prop.PropertyType == typeof(Dictionary<string, int>))
                {
                    Dictionary<string, int> newDict = new Dictionary<string, int>();
                    foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)propVal)
                    {
                        // Goes through ToString so any numeric form the reader produced is
                        // accepted, e.g. a long 3 becomes "3" and then 3; a value such as "2.5"
                        // throws FormatException.
                        newDict[kvp.Key] = int.Parse(kvp.Value.ToString());
                    }
                    propVal = newDict;
                }
                
                if (prop.PropertyType == typeof(CogConstants.ResourceType))
                {
                    // This parse is case-sensitive, unlike the ActionType parse above.
                    CogConstants.ResourceType resourceType = (CogConstants.ResourceType)Enum.Parse(typeof(CogConstants.ResourceType), propVal.ToString());
                    propVal = resourceType;
                }
                
                // Any other property type gets the raw parsed value, which must already match the
                // property type or SetValue throws.
                prop.SetValue( retInstance, propVal, null );
            }
        }
        return retInstance;
    }
    
    public override Dictionary<string, object> WriteJson (Type type, object value)
    {
        Dictionary<string, object> retVal = new Dictionary<string, object>();
        
        // Uses the type passed in, not value.GetType(), so only that type's properties are
        // emitted.
        PropertyInfo[] properties = type.GetProperties();        
        //Serialize all writable properties
        foreach(PropertyInfo prop in properties) {
            if (prop.CanWrite) {
                // Only writable properties are written, matching ReadJson, which only assigns
                // writable ones; each value is left for the writer to serialize further.
                retVal.Add(prop.Name, prop.GetGetMethod().Invoke(value, null));
            }
        }
        
        return retVal;
    }
}
