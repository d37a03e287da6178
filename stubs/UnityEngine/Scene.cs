// Stands in for Unity's scene runtime: roots, component lifecycle (Awake/OnEnable/OnDisable/OnDestroy), messages, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class Scene
	{
		internal static List<GameObject> Roots = new List<GameObject>();
		internal static List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly object Missing = new object();
		static List<KeyValuePair<Object, float>> _doomed = new List<KeyValuePair<Object, float>>();
		static Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal static void Clear() { Roots.Clear(); Behaviours.Clear(); _doomed.Clear(); }

		#region Lifecycle

		internal static void Refresh(GameObject g)
		{
			foreach (Transform t in g._t._children.ToArray()) Refresh(t._go);
			foreach (Component c in g._comps.ToArray()) if (c is MonoBehaviour) Refresh((MonoBehaviour)c);
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject g = mb._go;
			if (mb._destroyed || g == null || g._template || g._destroyed) return;
			bool act = g.activeInHierarchy;
			if (act && !mb._awoken)
			{
				mb._awoken = true;
				Behaviours.Add(mb);
				Call(mb, "Awake");
				if (mb._destroyed) return;
				act = g.activeInHierarchy;
			}
			bool live = act && mb._enabled;
			if (live != mb._live) { mb._live = live; Call(mb, live ? "OnEnable" : "OnDisable"); }
			if (!act) Coroutines.Stop(mb);
		}

		#endregion

		#region Messages

		static MethodInfo Method(Type type, string name, int args)
		{
			(Type, string, int) key = (type, name, args);
			MethodInfo m;
			if (_methods.TryGetValue(key, out m)) return m;
			for (Type b = type; m == null && b != null && b.Namespace != "UnityEngine"; b = b.BaseType)
				foreach (MethodInfo mi in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters) { m = mi; break; }
			return _methods[key] = m;
		}

		internal static bool Has(object target, string name) { return Method(target.GetType(), name, 0) != null; }

		// Calls a message on an object by reflection (any access level); Missing when it has no such method.
		internal static object Call(object target, string name, object arg = null, bool hasArg = false)
		{
			Type type = target.GetType();
			MethodInfo m = Method(type, name, hasArg ? 1 : 0) ?? Method(type, name, hasArg ? 0 : 1);
			if (m == null) return Missing;
			object[] args = null;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (arg == null) arg = pt.IsValueType ? Activator.CreateInstance(pt) : null;
				else if (!pt.IsInstanceOfType(arg) && arg is IConvertible) try { arg = Convert.ChangeType(arg, pt); } catch (Exception) { }
				args = new[] { arg };
			}
			try
			{
				object r = m.Invoke(target, args);
				if (r is IEnumerator && target is MonoBehaviour) Coroutines.Start((MonoBehaviour)target, (IEnumerator)r);
				return r;
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}

		internal static void Send(IEnumerable<GameObject> objects, string name, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (GameObject g in objects)
				if (!g._destroyed && g.activeInHierarchy)
					foreach (Component c in g._comps.ToArray())
						if (c is MonoBehaviour && !c._destroyed && Call(c, name, value, value != null) != Missing) any = true;
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		// Sends a message to every awake behaviour on an active object (OnLevelWasLoaded, OnApplicationQuit).
		internal static void SendAll(string name, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours.ToArray())
				if (!mb._destroyed && mb._go.activeInHierarchy) Call(mb, name, arg, arg != null);
		}

		#endregion

		#region Destroy

		internal static void DestroyLater(Object o, float t) { _doomed.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }

		internal static void DestroyDue()
		{
			foreach (KeyValuePair<Object, float> d in _doomed.ToArray())
				if (d.Value <= Time.time) { _doomed.Remove(d); DestroyNow(d.Key); }
		}

		internal static void DestroyNow(Object o)
		{
			if (o._destroyed) return;
			GameObject g = o as GameObject;
			Component comp = o as Component;
			if ((g ?? (comp != null ? comp._go : null)) is GameObject owner && owner._template) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			if (o is Transform) { Debug.LogError("Can't destroy Transform component of '" + o.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); return; }
			if (g == null && comp == null) { o._destroyed = true; return; }
			List<Component> all = new List<Component>();
			if (g != null) foreach (Component c in g.GetComponentsInChildren<Component>(true)) all.Add(c);
			else all.Add(comp);
			foreach (Component c in all)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb._live) { mb._live = false; Call(mb, "OnDisable"); }
			}
			foreach (Component c in all)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb._awoken && !mb._destroyed) Call(mb, "OnDestroy");
			}
			if (g != null)
			{
				if (g._t._parent != null) g._t._parent._children.Remove(g._t); else Roots.Remove(g);
				foreach (Component c in all) c._go._destroyed = true;
			}
			else comp._go._comps.Remove(comp);
			foreach (Component c in all)
			{
				c._destroyed = true;
				if (c is MonoBehaviour) Coroutines.Forget((MonoBehaviour)c);
			}
		}

		#endregion

		#region Instantiate

		internal static Object Instantiate(Object original, Vector3? position, Quaternion rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject g = original as GameObject ?? (original is Component ? ((Component)original)._go : null);
			if (g == null)
			{
				Object o = Serializer.CloneObject(original);
				o._name = original._name + "(Clone)";
				return o;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTrees(new[] { g }, map)[0];
			clone._name = g._name + "(Clone)";
			clone._t._pos = position ?? g._t.position;
			clone._t._rot = position.HasValue ? rotation : g._t.rotation;
			Refresh(clone);
			return map[original];
		}

		// Clones object trees into the scene as roots, without messages; serialized fields are copied with references remapped.
		internal static List<GameObject> CloneTrees(IList<GameObject> sources, Dictionary<Object, Object> map)
		{
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			List<GameObject> clones = new List<GameObject>();
			foreach (GameObject s in sources)
			{
				GameObject c = CloneTree(s, null, map, pairs);
				Roots.Add(c);
				clones.Add(c);
			}
			foreach (KeyValuePair<Component, Component> p in pairs) Serializer.CopyFields(p.Key, p.Value, map);
			return clones;
		}

		static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject g = new GameObject(s._name, true);
			g._template = false;
			g._active = s._active; g.tag = s.tag; g.layer = s.layer;
			map[s] = g;
			foreach (Component c in s._comps)
			{
				Component n = c is Transform ? g._t : g.Add(c.GetType());
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			if (parent != null) { g._t._parent = parent; parent._children.Add(g._t); }
			foreach (Transform child in s._t._children) CloneTree(child._go, g._t, map, pairs);
			return g;
		}

		#endregion

		#region Queries

		internal static IEnumerable<GameObject> AllObjects()
		{
			Stack<Transform> stack = new Stack<Transform>();
			for (int i = Roots.Count - 1; i >= 0; i--) stack.Push(Roots[i]._t);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				yield return t._go;
				for (int i = t._children.Count - 1; i >= 0; i--) stack.Push(t._children[i]);
			}
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject g in new List<GameObject>(AllObjects()))
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g._comps.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		// An active object by path: anchored at a root when the path starts with '/', else any object whose path ends so.
		internal static GameObject Find(string path, bool anchored)
		{
			// A trailing '#' and a number, as in 'Enemy#2', makes this stub return a later match.
			// For 'Enemy#2', skip is parsed as 2 and cut to 1. The first matching object then
			// takes skip from 1 to 0 without returning, and the second one is returned. Unity's
			// GameObject.Find has no such suffix and reads it as part of the name.
			int skip = 0, hash = path.LastIndexOf('#');
			if (hash > 0 && int.TryParse(path.Substring(hash + 1), out skip)) { path = path.Substring(0, hash); skip--; }
			if (path.StartsWith("/")) { anchored = true; path = path.Substring(1); }
			string[] parts = path.Split('/');
			foreach (GameObject g in AllObjects())
			{
				if (!g.activeInHierarchy || g._name != parts[parts.Length - 1]) continue;
				Transform t = g._t;
				int i = parts.Length - 1;
				while (i > 0 && t._parent != null && t._parent._go._name == parts[i - 1]) { t = t._parent; i--; }
				if (i == 0 && (!anchored || t._parent == null) && skip-- <= 0) return g;
			}
			return null;
		}

		static Dictionary<string, List<Type>> _types;
		static int _assemblies;

		// A type by simple or full name among the loaded assemblies, assignable to baseType (a global one first).
		internal static Type FindType(string name, Type baseType)
		{
			if (_types == null) foreach (string a in new[] { "Assembly-CSharp", "Addons" }) try { Assembly.Load(a); } catch (Exception) { }
			Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
			if (_types == null || all.Length != _assemblies)
			{
				_types = new Dictionary<string, List<Type>>();
				_assemblies = all.Length;
				foreach (Assembly a in all)
				{
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type t in types)
						if (t != null)
							foreach (string n in new[] { t.Name, t.FullName })
							{
								List<Type> l;
								if (!_types.TryGetValue(n, out l)) _types[n] = l = new List<Type>();
								l.Add(t);
							}
				}
			}
			Type found = null;
			List<Type> candidates;
			if (_types.TryGetValue(name, out candidates))
				foreach (Type t in candidates) if (baseType.IsAssignableFrom(t) && (found == null || t.Namespace == null)) found = t;
			return found;
		}

		#endregion
	}
}
