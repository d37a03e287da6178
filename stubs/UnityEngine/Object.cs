// Stands in for UnityEngine.Object (null semantics, Instantiate, Destroy, Find), ScriptableObject and the attributes.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal string _name = "";
		[NonSerialized] internal bool _destroyed;
		[NonSerialized] readonly int _id = ++s_ids;
		static int s_ids;

		public string name
		{
			get { Component c = this as Component; return c != null && c._go != null ? c._go._name : _name; }
			set { Component c = this as Component; if (c != null && c._go != null) c._go._name = value; else _name = value; }
		}
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return _id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool Dead(Object o) { return (object)o == null || o._destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : !Dead(b) && (object)a == (object)b; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public static Object Instantiate(Object original) { return Scene.Instantiate(original, null, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Scene.Instantiate(original, position, rotation); }
		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { if (obj) Scene.DestroyLater(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0); }
		public static void DestroyImmediate(Object obj) { if (obj) Scene.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (g != null) g.transform.root.gameObject._persistent = true;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> l = new List<T>();
			foreach (Object o in Scene.FindAll(typeof(T))) l.Add((T)o);
			return l.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { ScriptableObject s = (ScriptableObject)Activator.CreateInstance(type, true); s._name = ""; StandIn.Serializer.Defaults(s); return s; }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	/// <summary>
	/// Two of Unity's HideFlags, with the same values; Unity's enum has more, such as DontSave.
	/// </summary>
	[Flags] public enum HideFlags { HideInHierarchy = 1, HideInInspector = 2 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	/// <summary>
	/// Only Sphere here; Unity also has Cube, Capsule, Cylinder, Plane and Quad.
	/// </summary>
	public enum PrimitiveType { Sphere }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// One type only; Unity's RequireComponent also takes two or three, kept in m_Type1 and
		/// m_Type2.
		/// </summary>
		public Type m_Type0;
		public RequireComponent(Type type) { m_Type0 = type; }
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// Drops the menu path, which Unity's attribute keeps as componentMenu.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
}
