// Stands in for Unity's coroutines (Coroutine, WaitForSeconds ...) and MonoBehaviour.Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float _s; public WaitForSeconds(float seconds) { _s = seconds; } }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _e;
		internal bool _done;
		internal object _wait;
		internal int _frame;
		internal float _until;
	}
	/// <summary>
	/// Only isDone here; Unity's AsyncOperation also has progress, priority and
	/// allowSceneActivation.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		class Invocation { internal MonoBehaviour mb; internal string name; internal float time; internal bool dead; }
		static List<Coroutine> _all = new List<Coroutine>();
		static List<Invocation> _invokes = new List<Invocation>();

		internal static void Clear() { _all.Clear(); _invokes.Clear(); }

		internal static Coroutine Start(MonoBehaviour mb, IEnumerator e)
		{
			if (e == null) return null;
			if (mb._destroyed || mb._go._template || !mb._go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { _owner = mb, _e = e };
			_all.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			object y;
			try
			{
				if (!co._e.MoveNext()) { co._done = true; return; }
				y = co._e.Current;
			}
			catch (Exception ex) { Debug.LogException(ex); co._done = true; return; }
			if (co._done) return;
			if (y is IEnumerator) y = Start(co._owner, (IEnumerator)y);
			co._wait = y;
			co._frame = Time.frameCount;
			if (y is WaitForSeconds) co._until = Time.time + ((WaitForSeconds)y)._s;
		}

		static bool Ready(Coroutine co)
		{
			object w = co._wait;
			if (w is Coroutine) return ((Coroutine)w)._done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return Time.frameCount > co._frame && (!(w is WaitForSeconds) || Time.time >= co._until);
		}

		internal static void Run()
		{
			foreach (Coroutine co in _all.ToArray())
			{
				if (co._done) continue;
				if (co._owner._destroyed) co._done = true;
				else if (Ready(co)) Step(co);
			}
			_all.RemoveAll(c => c._done);
		}

		internal static void Stop(MonoBehaviour mb)
		{
			foreach (Coroutine co in _all) if (co._owner == (object)mb) co._done = true;
		}

		internal static void Forget(MonoBehaviour mb) { Stop(mb); CancelInvoke(mb, null); }

		internal static void Invoke(MonoBehaviour mb, string name, float delay)
		{
			_invokes.Add(new Invocation { mb = mb, name = name, time = Time.time + delay });
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in _invokes.ToArray())
			{
				if (i.dead || i.time > Time.time) continue;
				if (i.mb._destroyed) { i.dead = true; continue; }
				i.dead = true;
				if (Scene.Call(i.mb, i.name) == Scene.Missing) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
			}
			_invokes.RemoveAll(i => i.dead);
		}

		internal static bool IsInvoking(MonoBehaviour mb, string name)
		{
			return _invokes.Exists(i => !i.dead && i.mb == (object)mb && i.name == name);
		}

		internal static void CancelInvoke(MonoBehaviour mb, string name)
		{
			foreach (Invocation i in _invokes) if (i.mb == (object)mb && (name == null || i.name == name)) i.dead = true;
		}
	}
}
