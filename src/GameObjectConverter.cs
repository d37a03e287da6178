/*
 * Converts a Unity GameObject hierarchy to and from nested dictionaries for the JsonFx writer and
 * reader. WriteJson records the object's name and one entry per CogMonoBehaviour component,
 * holding its type name plus chosen writable properties and public instance fields. It also
 * records the object's direct children as GameObjects. ReadJson reverses this: it creates a new
 * GameObject and adds each component by its type name. It assigns properties as given and rebuilds
 * enum, float, filter list, multiplier and gradient fields by type, then reads or adopts each
 * child and parents it under the new object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using Pathfinding.Serialization.JsonFx;

public class GameObjectConverter : JsonConverter
{
	public GameObjectConverter ()
	{
	}
	
	public override bool CanConvert (Type type)
	{
		return type == typeof(GameObject);
	}

	public override object ReadJson (Type type, Dictionary<string, object> values)
	{
		// Only GameObject is handled; every other type falls through to the exception at the end.
		if (type == typeof(GameObject)) {
			GameObject newGameObject = new GameObject();
			newGameObject.name = (string)values["name"];
            
            Debug.Log("components=" + values["components"]);
            
            // The components entry must be an object array of dictionaries, each with type,
            // properties and fields keys, as WriteJson produces.
            object[] newGameObjectComponents = (object[])values["components"];
            foreach (object newGameObjectComponent in newGameObjectComponents) {
                Dictionary<string, object> component = (Dictionary<string, object>)newGameObjectComponent;
                
                // Resolved from the bare type name stored by WriteJson, so the component type must
                // be findable by that name alone or later reflection calls fail.
                Type newType = Type.GetType((string)component["type"]);
                
                Debug.Log("Adding component '" + component["type"] + "'");
                // Unity's string overload of AddComponent, which uses the same stored name.
                Component newComponent = newGameObject.AddComponent((string)component["type"]);
                
                Dictionary<string, object> properties = (Dictionary<string, object>)component["properties"];
                foreach (KeyValuePair<string, object> property in properties) {
                    // Properties are assigned without conversion, so each stored value must
                    // already match the property type.
                    newType.GetProperty(property.Key).SetValue(newComponent, property.Value, null);
                }
                
                Dictionary<string, object> fields = (Dictionary<string, object>)component["fields"];
                foreach (KeyValuePair<string, object> field in fields) {
                	FieldInfo fieldInfo = newType.GetField(field.Key);
                    // Enum fields come back as text and are parsed by name.
                    if(fieldInfo.FieldType.IsEnum) {
                        fieldInfo.SetValue(newComponent, Enum.Parse(fieldInfo.FieldType, field.Value.ToString()));
                    } else if (fieldInfo.FieldType == typeof(float)) {
                        // Parsed from text so any numeric form the reader produced (int, double,
                        // string) becomes a float.
                        fieldInfo.SetValue(newComponent, float.Parse(field.Value.ToString()));
                    } else if(fieldInfo.FieldType == typeof(List<CogAbilityTargetFilter.CogFilter>)) {
                    	// Each filter dictionary needs FilterType; FilterValue is optional and
                    	// stays at its default when absent.
                    	object[] filters = (object[])field.Value;
                    	List<CogAbilityTargetFilter.CogFilter> cogFilters = new List<CogAbilityTargetFilter.CogFilter>();
                    	foreach(Dictionary<string, object> filter in filters) {
                    		CogAbilityTargetFilter.CogFilter cogFilter = new CogAbilityTargetFilter.CogFilter();
                    		cogFilter.FilterType = (CogAbilityTargetFilter.filterType)Enum.Parse(typeof(CogAbilityTargetFilter.filterType), filter["FilterType"].ToString());
                    		if(filter.ContainsKey("FilterValue")) {
                    			cogFilter.FilterValue = (string)filter["FilterValue"];
                    		}
                    		cogFilters.Add(cogFilter);
                    	}
                        fieldInfo.SetValue(newComponent, cogFilters);
                    } else if (fieldInfo.FieldType == typeof(AmountMultiplierProperties)) {
                        AmountMultiplierProperties amProperties = new AmountMultiplierProperties();
                        // Only multiplierOwner and multiplyAmountByCountOf are restored; other
                        // members keep the defaults of a new AmountMultiplierProperties.
                        amProperties.multiplierOwner = (CogCombatUtil.UnitListScope)Enum.Parse(typeof(CogCombatUtil.UnitListScope), ((Dictionary<string, object>)field.Value)["multiplierOwner"].ToString());
                        amProperties.multiplyAmountByCountOf = (CogAbility.Targetables)Enum.Parse(typeof(CogAbility.Targetables), ((Dictionary<string, object>)field.Value)["multiplyAmountByCountOf"].ToString());
                        fieldInfo.SetValue(newComponent, amProperties);
                    } else if (fieldInfo.FieldType == typeof(AudioClip)) {
                    	// skip - we won't be able to set these
                    } else if (fieldInfo.FieldType == typeof(Gradient)) {
                    	// rebuild gradient by hand
                    	Gradient newGrad = new Gradient();
                    	Dictionary<string, object> gradientData = (Dictionary<string, object>)field.Value;
                    	
                    	List<GradientColorKey> colorKeys = new List<GradientColorKey>();
                    	List<GradientAlphaKey> alphaKeys = new List<GradientAlphaKey>();
                    	// Each entry has the form "time/r/g/b" written by WriteJson.
                    	string[] serializedColorKeys = (string[])gradientData["colorKeys"];
                    	foreach(string csck in serializedColorKeys) {
                    		string[] splitCsck = csck.Split('/');
                    		float time = float.Parse(splitCsck[0]);
                    		// Example: "0.5/1/0/0" gives a key at time 0.5 with red 1, green 0,
                    		// blue 0 and alpha set to 255.
                    		Color color = new Color(float.Parse(splitCsck[1]), float.Parse(splitCsck[2]), float.Parse(splitCsck[3]), 255);
                    		colorKeys.Add(new GradientColorKey(color, time));
                    	}
                    	string[] serializedAlphaKeys = (string[])gradientData["alphaKeys"];
                    	foreach(string sak in serializedAlphaKeys) {
                    		string[] splitSak = sak.Split('/');
                    		// Alpha entries have the form "time/alpha", e.g. "1/0.25" gives alpha
                    		// 0.25 at time 1.
                    		float time = float.Parse(splitSak[0]);
                    		float alpha = float.Parse(splitSak[1]);
                    		alphaKeys.Add(new GradientAlphaKey(alpha, time));
                    	}
                    	newGrad.SetKeys(colorKeys.ToArray(), alphaKeys.ToArray());
                    	fieldInfo.SetValue(newComponent, newGrad);
                    } else {
                        // Any other field type takes the parsed value as is and must already match
                        // the field type.
                        fieldInfo.SetValue(newComponent, field.Value);
                    }
                }
            }
            
            // Children are optional; an entry may already be a GameObject or still be a dictionary
            // that is read recursively with this same method.
            if (values.ContainsKey("children")) {
                foreach (object child in (object[])values["children"]) {
                    GameObject childGameObject = child as GameObject;
                    if (childGameObject == null && child is Dictionary<string, object>) {
                        childGameObject = (GameObject)ReadJson(typeof(GameObject), (Dictionary<string, object>)child);
                    }
                    if (childGameObject != null) {
                        // Parenting through transform.parent attaches each child to the newly
                        // built object, so the whole hierarchy is rebuilt.
                        childGameObject.transform.parent = newGameObject.transform;
                    }
                }
            }
            
			return newGameObject;
		}

        // Signals that the converter was used for a type other than GameObject.
        throw new NotImplementedException("Can only read GameObject. Not objects of type " + type);
    }
    
    public override Dictionary<string, object> WriteJson (Type type, object value)
    {
        if (type == typeof(GameObject))
        {
            GameObject go = (GameObject)value;
            
            // Collects only the direct children; deeper levels are reached when the writer
            // converts each child GameObject in turn, giving the nested dictionaries ReadJson
            // recurses into.
            List< GameObject > children = new List<GameObject >();
            
            for (int childIndex = 0; childIndex < go.transform.childCount; childIndex++)
            {
                // go.transform.GetChild returns the next level of children.
                Transform child = go.transform.GetChild(childIndex);
                GameObject childGameObject = child.gameObject;
                children.Add(childGameObject);
            }
            
            List<Dictionary<string, object>> serializedComponents = new List<Dictionary<string, object>>();
            // Only CogMonoBehaviour components are written, so Transform and other built-in
            // components are not restored by ReadJson.
            foreach(CogMonoBehaviour comp in go.GetComponents<CogMonoBehaviour>()) {
                Dictionary<string, object> component = new Dictionary<string, object>();
                // The short Name without namespace, which is what ReadJson passes to Type.GetType
                // and AddComponent.
                component.Add("type", comp.GetType().Name);
                
                Dictionary<string, object> properties = new Dictionary<string, object>();
                // Looks the type up again by its bare name, which must resolve to the same
                // component type.
                PropertyInfo[] propertyInfo = Type.GetType(comp.GetType().Name).GetProperties();
                foreach (PropertyInfo currentPropertyInfo in propertyInfo)
                {
                    // Skip non-gameplay properties
                    if(currentPropertyInfo.Name == "useGUILayout" ||
                      currentPropertyInfo.Name == "enabled" ||
                      currentPropertyInfo.Name == "hideFlags" ||
                      currentPropertyInfo.Name == "name" ||
                      currentPropertyInfo.Name == "tag" ||
                      currentPropertyInfo.Name == "active") {
                        // These inherited Unity properties hold no game state, so they are left
                        // out of the output.
                        continue;
                    }
                    
                    // Only properties that can be both read here and assigned back in ReadJson are
                    // kept.
                    if(currentPropertyInfo.CanWrite && currentPropertyInfo.CanRead) {
                        properties.Add( currentPropertyInfo.Name, currentPropertyInfo.GetGetMethod().Invoke(comp, null) );
                    }
                }
                
                Dictionary<string, object> fields = new Dictionary<string, object>();
                // The default GetFields returns public fields only; the check below further drops
                // static ones.
                FieldInfo[] fieldInfo = Type.GetType(comp.GetType().Name).GetFields();
                
                foreach (FieldInfo currentFieldInfo in fieldInfo)
                {
                    if(currentFieldInfo.IsPublic && !currentFieldInfo.IsStatic) {
                        object thisValue = currentFieldInfo.GetValue(comp);
                        
                        // Skip non-gameplay properties
                        if(thisValue is AudioClip) {
                            // AudioClip values never reach fields: null ones skip via continue and
                            // non-null ones pass this branch without being added, matching
                            // ReadJson, which skips AudioClip.
                            if(((AudioClip)thisValue) == null) {
                                continue;
                            }
                        }
                        else if(currentFieldInfo.FieldType == typeof(Gradient)) {
                        	// serialize Gradient by hand
                        	Dictionary<string, object> gradientDictionary = new Dictionary<string, object>();
                        	Gradient gradient = thisValue as Gradient;
                        	// The keys are read by reflection, with non-public binding, instead of
                        	// through direct member access.
                        	PropertyInfo colorKeysPropertyInfo = typeof(Gradient).GetProperty("colorKeys", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        	PropertyInfo alphaKeysPropertyInfo = typeof(Gradient).GetProperty("alphaKeys", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        	GradientColorKey[] colorKeys = (GradientColorKey[])(colorKeysPropertyInfo.GetGetMethod().Invoke(gradient, null));
                        	GradientAlphaKey[] alphaKeys = (GradientAlphaKey[])(alphaKeysPropertyInfo.GetGetMethod().Invoke(gradient, null));
                        	
                        	// serialize colorKeys to a List<string> 
                        	List<string> serializedColorKeys = new List<string>();
                        	foreach(GradientColorKey colorKey in colorKeys) {
                        		// Encoded as "time/r/g/b" with no alpha, the exact form the reader
                        		// splits on '/'.
                        		serializedColorKeys.Add(colorKey.time + "/" + colorKey.color.r + "/" + colorKey.color.g + "/" + colorKey.color.b);
                        	}
                        	gradientDictionary.Add("colorKeys", serializedColorKeys);
                        	
                        	// serialize alphaKeys to a List<string> 
                        	List<string> serializedAlphaKeys = new List<string>();
                        	foreach(GradientAlphaKey alphaKey in alphaKeys) {
                        		// Encoded as "time/alpha", the form ReadJson splits on '/'.
                        		serializedAlphaKeys.Add(alphaKey.time + "/" + alphaKey.alpha);
                        	}
                        	gradientDictionary.Add("alphaKeys", serializedAlphaKeys);
                        	
                        	fields.Add(currentFieldInfo.Name, gradientDictionary);
                        }
                        else if (thisValue != null) {
                            // Null values are omitted, so on read those fields keep their
                            // component defaults.
                            fields.Add( currentFieldInfo.Name, thisValue );
                        }
                    }
                }
                
                component.Add("properties", properties);
                component.Add("fields", fields);
                serializedComponents.Add(component);
            }
            
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            retVal.Add("name", go.name);
            retVal.Add("components", serializedComponents);
            // Children stay as GameObjects so the writer converts each one with this converter.
            retVal.Add("children", children);
            return retVal;
        }
        throw new NotImplementedException("Can only write GameObject. Not objects of type " + type);
    }
}
