/*
 * Lets the JsonFx serializer read and write Unity Vector2, Vector3 and Vector4 values as objects
 * keyed "x", "y", "z" and "w". CanConvert accepts exactly these three types. ReadJson collects
 * whichever components are present and builds the requested type, and WriteJson emits only the
 * components that type has.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class VectorConverter : JsonConverter
{
	public VectorConverter ()
	{
	}
	
	public override bool CanConvert (Type type)
	{
		return type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4);
	}

	public override object ReadJson (Type type, Dictionary<string, object> values)
	{
		// Each component missing from the input stays 0, and keys the target type lacks are
		// ignored. For example, {"x":1} read as a Vector3 gives (1, 0, 0), and a "z" read for a
		// Vector2 is dropped.
		float x = 0.0f, y = 0.0f, z = 0.0f, w = 0.0f;
		if (values.ContainsKey ("x")) {
			x = CastFloat(values["x"]);
		}
		if (values.ContainsKey ("y")) {
			y = CastFloat(values["y"]);
		}
		if (values.ContainsKey ("z")) {
			z = CastFloat(values["z"]);
		}
		if (values.ContainsKey ("w")) {
			w = CastFloat(values["w"]);
		}
		
		if (type == typeof(Vector2)) {
			return new Vector2 (x, y);
		}
		if (type == typeof(Vector3)) {
			return new Vector3 (x, y, z);
		}
		if (type == typeof(Vector4)) {
			return new Vector4 (x, y, z, w);
		}
		// Reached only for a type other than the three vector types, which CanConvert already
		// rejects.
		throw new NotImplementedException ("Can only read Vector2,3,4. Not objects of type " + type);
	}

	/// <summary>
	/// Each branch unboxes value with a cast that matches type, so type must be the runtime type of
	/// value or the cast throws an InvalidCastException.
	/// </summary>
	public override Dictionary<string, object> WriteJson (Type type, object value)
    {
        Dictionary<string, object> retVal;
        if (type == typeof(Vector2))
        {
            Vector2 vector2 = (Vector2)value;
            retVal = new Dictionary<string, object>();
            retVal.Add("x", vector2.x);
            retVal.Add("y", vector2.y);
            return retVal;
        }
        if (type == typeof(Vector3))
        {
            Vector3 vector3 = (Vector3)value;
            retVal = new Dictionary<string, object>();
            retVal.Add("x", vector3.x);
            retVal.Add("y", vector3.y);
            retVal.Add("z", vector3.z);
            return retVal;
        }
        if (type == typeof(Vector4))
        {
            Vector4 vector4 = (Vector4)value;
            retVal = new Dictionary<string, object>();
            retVal.Add("x", vector4.x);
            retVal.Add("y", vector4.y);
            retVal.Add("z", vector4.z);
            retVal.Add("w", vector4.w);
            return retVal;
        }
        throw new NotImplementedException("Can only write Vector2,3,4. Not objects of type " + type);
    }
}
