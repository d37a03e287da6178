// Stand-in for Holoville HOTween's Tweener: steps the named fields or properties of its target over game time.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener
	{
		private class Prop
		{
			public MemberInfo member;
			public object from;
			public object to;
		}

		private readonly object _target;
		private readonly float _duration;
		private readonly TweenParms _parms;
		private readonly List<Prop> _props = new List<Prop>();
		private float _elapsed;
		private bool _started;
		internal bool isDead;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			_target = target;
			_duration = duration;
			_parms = parms;
			foreach (KeyValuePair<string, object> prop in parms.props)
			{
				MemberInfo member = (MemberInfo)target.GetType().GetProperty(prop.Key) ?? target.GetType().GetField(prop.Key);
				if (member == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no property or field " + prop.Key);
					continue;
				}
				object to = prop.Value is ABSTweenPlugin ? ((ABSTweenPlugin)prop.Value).endValue : prop.Value;
				_props.Add(new Prop { member = member, to = to });
			}
		}

		public void Kill()
		{
			isDead = true;
		}

		// Gives up the properties that a newer tween of the same target has started on.
		internal void Drop(Tweener newer)
		{
			if (_started && ReferenceEquals(_target, newer._target))
			{
				_props.RemoveAll(p => newer._props.Exists(n => n.member.Name == p.member.Name));
				isDead |= _props.Count == 0;
			}
		}

		internal void Step(float deltaTime)
		{
			if (isDead || (_target is UnityEngine.Object && (UnityEngine.Object)_target == null))
			{
				isDead = true;
				return;
			}
			_elapsed += deltaTime;
			if (_elapsed < _parms.delay)
			{
				return;
			}
			if (!_started)
			{
				_started = true;
				_props.ForEach(p => p.from = Get(p.member));
				HOTween.Overwrite(this);
			}
			float t = _duration > 0f ? Math.Min(1f, (_elapsed - _parms.delay) / _duration) : 1f;
			// Every tween follows EaseOutQuad, t*(2-t), so at t = 0.5 it has covered 0.75 of the
			// way; HOTween can apply other ease types, but this curve is the only one here.
			float eased = t * (2f - t); // EaseOutQuad, the only ease src sets
			foreach (Prop p in _props)
			{
				Set(p.member, Lerp(p.from, p.to, eased));
			}
			if (t < 1f)
			{
				return;
			}
			isDead = true;
			if (_parms.onComplete != null)
			{
				_parms.onComplete();
			}
			if (_parms.messageTarget != null)
			{
				_parms.messageTarget.SendMessage(_parms.messageName, _parms.messageValue);
			}
		}

		private object Get(MemberInfo member)
		{
			return member is PropertyInfo ? ((PropertyInfo)member).GetValue(_target, null) : ((FieldInfo)member).GetValue(_target);
		}

		private void Set(MemberInfo member, object value)
		{
			if (member is PropertyInfo)
			{
				PropertyInfo property = (PropertyInfo)member;
				property.SetValue(_target, Convert.ChangeType(value, property.PropertyType), null);
			}
			else
			{
				FieldInfo field = (FieldInfo)member;
				field.SetValue(_target, Convert.ChangeType(value, field.FieldType));
			}
		}

		/// <summary>
		/// Only Color and numeric values are blended here, while HOTween also tweens vectors,
		/// quaternions and other types.
		/// </summary>
		private static object Lerp(object from, object to, float t)
		{
			if (from is Color)
			{
				Color a = (Color)from;
				Color b = (Color)to;
				return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
			}
			float f = Convert.ToSingle(from);
			return f + (Convert.ToSingle(to) - f) * t;
		}
	}
}
