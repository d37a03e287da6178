// Stands in for UnityEngine.Transform: the hierarchy and its position/rotation/scale maths.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized] internal Transform _parent;
		[System.NonSerialized] internal List<Transform> _children = new List<Transform>();
		internal Vector3 _pos, _scale = Vector3.one;
		internal Quaternion _rot = Quaternion.identity;

		public Vector3 localPosition { get { return _pos; } set { _pos = value; } }
		public Quaternion localRotation { get { return _rot; } set { _rot = value; } }
		public Vector3 localScale { get { return _scale; } set { _scale = value; } }
		public Vector3 localEulerAngles { get { return _rot.eulerAngles; } set { _rot = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return _parent == null ? _pos : _parent.TransformPoint(_pos); }
			set { _pos = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? _rot : _parent.rotation * _rot; }
			set { _rot = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		/// <summary>
		/// This stub multiplies the local scales up the chain component by component and ignores
		/// every rotation. Unity's lossyScale also takes parent rotations into account where they
		/// skew the scale.
		/// </summary>
		public Vector3 lossyScale { get { return _parent == null ? _scale : Vector3.Scale(_parent.lossyScale, _scale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			p = _pos + _rot * Vector3.Scale(_scale, p);
			return _parent == null ? p : _parent.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(_rot) * (p - _pos);
			return new Vector3(Div(p.x, _scale.x), Div(p.y, _scale.y), Div(p.z, _scale.z));
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public void Rotate(Vector3 euler) { _rot = _rot * Quaternion.Euler(euler); }
		public void Rotate(Vector3 axis, float angle) { _rot = _rot * Quaternion.AngleAxis(angle, axis); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle, axis) * rotation; }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = _go.activeInHierarchy;
			if (_parent != null) _parent._children.Remove(this); else Scene.Roots.Remove(_go);
			_parent = p;
			if (p != null) p._children.Add(this); else if (!_go._template) Scene.Roots.Add(_go);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				_scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != _go.activeInHierarchy) Scene.Refresh(_go);
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t._children) if (c._go._name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
	}
}
