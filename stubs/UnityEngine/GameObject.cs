// Stands in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour (components, messages, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal Transform _t;
		[NonSerialized] internal List<Component> _comps = new List<Component>();
		[NonSerialized] internal bool _active = true, _template, _persistent;
		[NonSerialized] string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool template)
		{
			_name = name; _template = template;
			_t = new Transform(); _t._go = this; _comps.Add(_t);
			if (!template) Scene.Roots.Add(this);
		}

		public Transform transform { get { return _t; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept here, whereas Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public string tag { get { return _tag; } set { _tag = value; } }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy { get { return _active && (_t._parent == null || _t._parent._go.activeInHierarchy); } }
		public bool CompareTag(string tag) { return _tag == tag; }
		public void SetActive(bool value)
		{
			if (_active == value) return;
			_active = value;
			Scene.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { Type t = Scene.FindType(className, typeof(Component)); return t == null ? null : AddComponent(t); }
		public Component AddComponent(Type type)
		{
			Component c = Add(type);
			AddRequired();
			if (c is MonoBehaviour) Scene.Refresh((MonoBehaviour)c);
			return c;
		}
		internal Component Add(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c._go = this;
			_comps.Add(c);
			Serializer.Defaults(c);
			return c;
		}

		// The components that the ones on this object name with [RequireComponent] and lack.
		internal void AddRequired()
		{
			foreach (Component c in _comps.ToArray())
				foreach (RequireComponent r in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
					if (GetComponent(r.m_Type0) == null) Add(r.m_Type0);
		}

		public Component GetComponent(Type type) { foreach (Component c in _comps) if (type.IsInstanceOfType(c)) return c; return null; }
		public Component GetComponent(string type) { foreach (Component c in _comps) if (c.GetType().Name == type || c.GetType().FullName == type) return c; return null; }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return Collect<Component>(type, 0, true); }
		public T[] GetComponents<T>() { return Collect<T>(typeof(T), 0, true); }
		public Component GetComponentInChildren(Type type) { Component[] a = Collect<Component>(type, 1, false); return a.Length > 0 ? a[0] : null; }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(typeof(T), 1, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return Collect<T>(typeof(T), 1, false); }

		// where: 0 this object, 1 this and its children (depth first).
		T[] Collect<T>(Type type, int where, bool includeInactive)
		{
			List<T> l = new List<T>();
			Walk(this, type, l, includeInactive, where == 1);
			return l.ToArray();
		}
		static void Walk<T>(GameObject g, Type type, List<T> l, bool includeInactive, bool deep)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g._comps) if (type.IsInstanceOfType(c)) l.Add((T)(object)c);
			if (deep) foreach (Transform c in g._t._children.ToArray()) Walk(c._go, type, l, includeInactive, true);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Scene.Send(new[] { this }, methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			List<GameObject> l = new List<GameObject>();
			foreach (Transform t in _t.GetComponentsInChildren<Transform>()) l.Add(t._go);
			Scene.Send(l, methodName, value, options);
		}

		public static GameObject Find(string name) { return Scene.Find(name, false); }
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			// A tag that no object has, defined or not, gives an empty array here, whereas Unity
			// throws for a tag that is not defined.
			foreach (GameObject g in Scene.AllObjects()) if (g._tag == tag && g.activeInHierarchy) l.Add(g);
			return l.ToArray();
		}
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject g = new GameObject(type.ToString());
			// Every primitive gets a BoxCollider here, whatever its type, whereas Unity matches
			// the collider to the shape, such as a SphereCollider for a sphere.
			g.AddComponent<MeshFilter>(); g.AddComponent<MeshRenderer>(); g.AddComponent<BoxCollider>();
			return g;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject _go;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go._t; } }
		public bool CompareTag(string tag) { return _go.CompareTag(tag); }

		public Component GetComponent(string type) { return _go.GetComponent(type); }
		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public Component GetComponentInChildren(Type type) { return _go.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _go.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _go.BroadcastMessage(methodName, value, options); }

		public Renderer renderer { get { return _go.renderer; } }
		public Collider collider { get { return _go.collider; } }
		public Camera camera { get { return _go.camera; } }
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour) Scene.Refresh((MonoBehaviour)this); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool _awoken, _live, _started;

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
		public void StopAllCoroutines() { Coroutines.Stop(this); }

		public void Invoke(string methodName, float time) { Coroutines.Invoke(this, methodName, time); }
		public void CancelInvoke() { Coroutines.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Coroutines.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return Coroutines.IsInvoking(this, methodName); }
	}
}
