/*
 * Lets the JsonFx serializer read and write Unity Keyframe values as small objects holding only
 * the time under "t" and the value under "v". No other keyframe data is written or read back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class KeyframeConverter : JsonConverter
{
	public KeyframeConverter ()
	{
	}
	
	public override bool CanConvert (Type type)
	{
		return type == typeof(Keyframe);
	}

	public override object ReadJson (Type type, Dictionary<string, object> values)
	{
		// A missing key leaves that field at 0, so an empty object reads as a keyframe at time 0
		// with value 0.
		float t = 0.0f, v = 0.0f;
		if (values.ContainsKey ("t")) {
			t = CastFloat(values["t"]);
		}
		if (values.ContainsKey ("v")) {
			v = CastFloat(values["v"]);
		}
		
		if (type == typeof(Keyframe)) {
			return new Keyframe(t, v);
		} else {
			throw new NotImplementedException ("Can only read Vector2,3,4. Not objects of type " + type);
		}
	}

	public override Dictionary<string, object> WriteJson (Type type, object value)
    {
        if (type == typeof(Keyframe))
        {
        	// The cast unboxes the value, so value must really be a Keyframe when type says it is.
        	Keyframe keyframe = (Keyframe)value;
        	
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            retVal.Add("t", keyframe.time);
            retVal.Add("v", keyframe.value);
            
            return retVal;
        }
        throw new NotImplementedException("Can only write Keyframe. Not objects of type " + type);
    }
}
