// Stands in for Unity's rendering, audio, particle, animation and physics-shape classes: plain, they keep their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum TextAlignment { }
	public enum TextureWrapMode { Repeat }

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] _materials = new Material[1];
		[NonSerialized] bool _own;
		public Material sharedMaterial { get { return _materials[0] ?? (_materials[0] = new Material()); } }
		// As in Unity, .material gives this renderer its own copy of the shared material(s).
		public Material material
		{
			get { Own(); return _materials[0]; }
			set { _materials[0] = value; }
		}
		public Material[] materials { get { Own(); return (Material[])_materials.Clone(); } }
		void Own()
		{
			if (_own) return;
			_own = true;
			for (int i = 0; i < _materials.Length; i++) _materials[i] = _materials[i] == null ? new Material() : new Material(_materials[i]);
		}
		/// <summary>
		/// A zero-sized box at the transform's position in this stub; Unity gives the world-space
		/// box around the rendered mesh.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { public float startWidth, endWidth; }

	public class Material : Object
	{
		public Color color = Color.white;
		public Shader shader = Shader.Find("Diffuse");
		public int renderQueue = -1;
		Dictionary<string, float> _floats = new Dictionary<string, float>();
		public Material() { }
		public Material(Material source)
		{
			_name = source._name; color = source.color; shader = source.shader; renderQueue = source.renderQueue;
			_floats = new Dictionary<string, float>(source._floats);
		}
		public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Makes a new shader for any name, where Unity returns null when no shader of that name
		/// exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { _name = name }; }
	}

	public class Texture : Object
	{
		public int width = 1, height = 1;
		public TextureWrapMode wrapMode;
	}
	public class Texture2D : Texture
	{
		internal Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}
	public class Mesh : Object { }
	public class MeshFilter : Component { public Mesh mesh; }
	public class Font : Object
	{
		Material _material;
		public Material material { get { return _material ?? (_material = new Material()); } }
	}
	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text;
		public Color color = Color.white;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public float characterSize = 1, lineSpacing = 1, offsetZ, tabSize = 4;
		public bool richText = true;
	}

	[Serializable] public class Gradient
	{
		GradientColorKey[] _colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		GradientAlphaKey[] _alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
		public GradientColorKey[] colorKeys { get { return _colors; } set { _colors = value; } }
		public GradientAlphaKey[] alphaKeys { get { return _alphas; } set { _alphas = value; } }
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { _colors = colorKeys; _alphas = alphaKeys; }
		public Color Evaluate(float time)
		{
			Color c = Lerp(_colors, time, k => k.color, k => k.time);
			c.a = Lerp(_alphas, time, k => new Color(0, 0, 0, k.alpha), k => k.time).a;
			return c;
		}
		static Color Lerp<T>(T[] keys, float t, Func<T, Color> value, Func<T, float> at)
		{
			if (keys.Length == 0) return Color.white;
			if (t <= at(keys[0])) return value(keys[0]);
			for (int i = 1; i < keys.Length; i++)
				if (t <= at(keys[i])) return Color.Lerp(value(keys[i - 1]), value(keys[i]), Mathf.InverseLerp(at(keys[i - 1]), at(keys[i]), t));
			return value(keys[keys.Length - 1]);
		}
	}
	public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
	public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
	public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }
	[Serializable] public class AnimationCurve { public Keyframe[] keys = new Keyframe[0]; }

	public class AudioClip : Object { }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop, playOnAwake = true;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop is called; in Unity it also turns false when a
		/// non-looping clip finishes.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float startSpeed = 5, startSize = 1, gravityModifier;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
	}
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minSize = 0.1f, maxSize = 0.1f;
		public Vector3 worldVelocity, localVelocity, rndVelocity;
	}
	public class ParticleAnimator : Component { public Vector3 force, rndForce; }

	public class AnimationClip : Object { }
	public class Animation : Behaviour
	{
		// The default clip: a blank placeholder.
		public AnimationClip clip = new AnimationClip();
		/// <summary>
		/// Always returns true and plays nothing; Unity returns false when no clip of that name can
		/// be played.
		/// </summary>
		public bool Play(string animation) { return true; }
		public void PlayQueued(string animation) { }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// <summary>
		/// Ignores the collider's shape: through Physics.Hit it reports a hit only while this
		/// collider's object is the one being clicked, unlike Unity's test against the shape.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Physics.Hit(ray, distance, -1, this, out hitInfo); }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
