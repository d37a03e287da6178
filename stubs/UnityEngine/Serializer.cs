// Stands in for Unity's serializer as Instantiate uses it: which fields are serialized, and copying them into a clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	internal static class Serializer
	{
		static Dictionary<Type, List<FieldInfo>> _fields = new Dictionary<Type, List<FieldInfo>>();

		// The stand-ins' own state (engine and add-ons) is copied whole; the game's classes follow Unity's rules.
		internal static bool Engine(Type t) { return t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Addons"; }

		// Serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type; base classes too.
		internal static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> l;
			if (_fields.TryGetValue(type, out l)) return l;
			l = new List<FieldInfo>();
			for (Type b = type; b != null && b != typeof(Object) && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (Engine(b) || (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)) l.Add(f);
				}
			return _fields[type] = l;
		}

		internal static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType && Engine(t)) return true;
			return !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// Unity's serializer leaves no serialized string, list, array or [Serializable] object of the game's null.
		internal static void Defaults(object o, int depth = 0)
		{
			if (Engine(o.GetType()) || depth > 7) return;
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(o);
				if (v == null && !typeof(Object).IsAssignableFrom(t))
					f.SetValue(o, v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t));
				if (v != null && !(v is string) && !(v is IList) && !(v is Object) && !t.IsValueType) Defaults(v, depth + 1);
			}
		}

		internal static Object CloneObject(Object o)
		{
			Object c = (Object)New(o.GetType());
			CopyFields(o, c, new Dictionary<Object, Object>());
			return c;
		}

		internal static object New(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map, depth));
		}

		// A value as the clone holds it: by value, except engine objects by reference (remapped into the clone).
		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (!Serializable(t)) return v;
			if (depth > 7) return null;
			if (t.IsArray)
			{
				Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return b;
			}
			if (v is IList)
			{
				IList b = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) b.Add(Copy(e, map, depth + 1));
				return b;
			}
			if (t.IsValueType && Engine(t)) return v;
			object c = New(t);
			CopyFields(v, c, map, depth + 1);
			return c;
		}
	}
}
