// Stand-in for Holoville HOTween's HOTween: starts tweens and steps them from a hidden object's Update.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		EaseOutQuad
	}

	public class HOTween
	{
		public static EaseType defEaseType = EaseType.EaseOutQuad;
		private static readonly List<Tweener> _tweens = new List<Tweener>();
		private static bool _overwrite;
		private static GameObject _driver;

		public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowOverwriteManager)
		{
			_overwrite = allowOverwriteManager;
		}

		public static Tweener To(object target, float duration, string propertyName, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(propertyName, endValue));
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			if (_driver == null)
			{
				_driver = new GameObject("HOTween");
				_driver.hideFlags = HideFlags.HideInHierarchy;
				Object.DontDestroyOnLoad(_driver);
				_driver.AddComponent<HOTweenDriver>();
			}
			Tweener tweener = new Tweener(target, duration, parms);
			_tweens.Add(tweener);
			return tweener;
		}

		// With the overwrite manager on, a tween that starts takes its properties from older tweens of the same target.
		internal static void Overwrite(Tweener started)
		{
			if (_overwrite)
			{
				_tweens.ForEach(t => { if (t != started) t.Drop(started); });
			}
		}

		internal static void Step(float deltaTime)
		{
			foreach (Tweener tweener in _tweens.ToArray())
			{
				tweener.Step(deltaTime);
			}
			_tweens.RemoveAll(t => t.isDead);
		}
	}

	public class HOTweenDriver : MonoBehaviour
	{
		private void Update()
		{
			HOTween.Step(Time.deltaTime);
		}
	}
}
