/*
 * Shows a direction arrow prefab during a tutorial step. EventBegin instantiates the prefab for
 * direction, optionally fades it in, parents it to Target and starts a bounce loop. BounceUp and
 * BounceDown start each other as coroutines on the arrow's CogScaleTransformBehavior, tweening the
 * local position out and back until the bounce limit is reached. EventEnd fades out and then
 * destroys the arrow, or destroys it at once. Every tween setter and bounce step checks instance,
 * so work still pending after destruction stops touching the arrow once the field is null.
 */
using System;
using System.Collections;

namespace CogScenario
{
	[Serializable]
	public class ArrowEvent : TutorialEvent
	{
		/// <summary>
		/// direction picks the prefab, while BounceDirection separately picks the axis and sign of
		/// the bounce; both default to Up, the enum's first member.
		/// </summary>
		public CogScenario.ArrowEvent.ArrowDirection direction;

		protected UnityEngine.GameObject target;

		public UnityEngine.Vector2 offset;

		public CogScenario.ArrowEvent.ArrowDirection BounceDirection;

		public bool FadeIn = true;

		public bool FadeOut = true;

		public bool Bounce = true;

		/// <summary>
		/// Counts out-moves. It is only ever incremented, so the count carries over if ShowArrow
		/// runs again on the same object.
		/// </summary>
		private int _numBounces;

		/// <summary>
		/// Distance in the arrow's local position units, applied once out and once back per bounce.
		/// </summary>
		private float _bounceDistance = 50f;

		private float _bounceTime = 0.3f;

		private int _maxBounces = 4;

		private CogScaleTransformBehavior _instanceSb;

		protected UnityEngine.GameObject instance;

		public virtual UnityEngine.GameObject Target
		{
			get
			{
				return this.target;
			}
			set
			{
				this.target = value;
			}
		}

		public override void EventBegin()
		{
			this.ShowArrow();
		}

		protected UnityEngine.GameObject GetArrow()
		{
			UnityEngine.GameObject result;
			// Right, and any value not matched above, loads the right-pointing prefab.
			if (this.direction == CogScenario.ArrowEvent.ArrowDirection.Down)
			{
				result = (CogAssetController.LoadResource("Scenarios/GUI/ArrowDown", string.Empty, true) as UnityEngine.GameObject);
			}
			else if (this.direction == CogScenario.ArrowEvent.ArrowDirection.Up)
			{
				result = (CogAssetController.LoadResource("Scenarios/GUI/ArrowUp", string.Empty, true) as UnityEngine.GameObject);
			}
			else if (this.direction == CogScenario.ArrowEvent.ArrowDirection.Left)
			{
				result = (CogAssetController.LoadResource("Scenarios/GUI/ArrowLeft", string.Empty, true) as UnityEngine.GameObject);
			}
			else
			{
				result = (CogAssetController.LoadResource("Scenarios/GUI/ArrowRight", string.Empty, true) as UnityEngine.GameObject);
			}
			return result;
		}

		protected virtual void ShowArrow()
		{
			UnityEngine.GameObject arrow = this.GetArrow();
			this.instance = (UnityEngine.Object.Instantiate(arrow) as UnityEngine.GameObject);
			CogScaleTransformBehavior component = this.instance.GetComponent<CogScaleTransformBehavior>();
			if (this.FadeIn)
			{
				// Opacity is set to 0 before the tween starts so the arrow does not show at full
				// opacity before the first tween step; the tween then runs 0 to 1 over FADE_TIME.
				CogUtil.SetRecursiveOpacity(this.instance, 0f);
				component.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetOpacity), 0f, 1f, CogTutorialAbilityFunction.FADE_TIME, 0f));
			}
			if (this.Target != null)
			{
				component.SetParent(this.Target.transform);
			}
			if (this.Bounce)
			{
				// The first bounce waits FADE_TIME so it begins once the fade-in has finished.
				component.StartCoroutine(this.BounceUp(CogTutorialAbilityFunction.FADE_TIME));
			}
			// Assigned after the bounce coroutine is started; this still works because BounceUp
			// first yields a wait before it reads _instanceSb.
			this._instanceSb = component;
		}

		private IEnumerator BounceUp(float wait)
		{
			// These coroutines run on the arrow's own component, so destroying the arrow object
			// also stops them; the null check covers a cleared instance before that happens.
			yield return new UnityEngine.WaitForSeconds(wait);
			if (this.instance != null)
			{
				this._numBounces++;
				switch (this.BounceDirection)
				{
				case CogScenario.ArrowEvent.ArrowDirection.Up:
					// Each tween starts from the current local position, so every move is relative
					// to wherever the arrow is at that moment.
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceY), this._instanceSb.localPosition.y, this._instanceSb.localPosition.y + this._bounceDistance, this._bounceTime, 0f));
					break;
				case CogScenario.ArrowEvent.ArrowDirection.Down:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceY), this._instanceSb.localPosition.y, this._instanceSb.localPosition.y - this._bounceDistance, this._bounceTime, 0f));
					break;
				case CogScenario.ArrowEvent.ArrowDirection.Left:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceX), this._instanceSb.localPosition.x, this._instanceSb.localPosition.x - this._bounceDistance, this._bounceTime, 0f));
					break;
				case CogScenario.ArrowEvent.ArrowDirection.Right:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceX), this._instanceSb.localPosition.x, this._instanceSb.localPosition.x + this._bounceDistance, this._bounceTime, 0f));
					break;
				}
				// The extra 0.1 s lets the 0.3 s out-tween finish before the return move begins.
				this._instanceSb.StartCoroutine(this.BounceDown(this._bounceTime + 0.1f));
			}
		}

		private IEnumerator BounceDown(float wait)
		{
			yield return new UnityEngine.WaitForSeconds(wait);
			if (this.instance != null)
			{
				// Each case uses the opposite sign from BounceUp, bringing the arrow back to where
				// the out-move started.
				switch (this.BounceDirection)
				{
				case CogScenario.ArrowEvent.ArrowDirection.Up:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceY), this._instanceSb.localPosition.y, this._instanceSb.localPosition.y - this._bounceDistance, this._bounceTime, 0f));
					break;
				case CogScenario.ArrowEvent.ArrowDirection.Down:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceY), this._instanceSb.localPosition.y, this._instanceSb.localPosition.y + this._bounceDistance, this._bounceTime, 0f));
					break;
				case CogScenario.ArrowEvent.ArrowDirection.Left:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceX), this._instanceSb.localPosition.x, this._instanceSb.localPosition.x + this._bounceDistance, this._bounceTime, 0f));
					break;
				case CogScenario.ArrowEvent.ArrowDirection.Right:
					this._instanceSb.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetInstanceX), this._instanceSb.localPosition.x, this._instanceSb.localPosition.x - this._bounceDistance, this._bounceTime, 0f));
					break;
				}
				// Timing with the defaults: BounceUp runs at 0.25, 1.05, 1.85 and 2.65 s, and
				// BounceDown at 0.65, 1.45, 2.25 and 3.05 s. After the fourth return, _numBounces
				// is 4, which is not below 4, so the loop ends with the arrow back in place at
				// 3.35 s.
				if (this._numBounces < this._maxBounces)
				{
					this._instanceSb.StartCoroutine(this.BounceUp(this._bounceTime + 0.1f));
				}
			}
		}

		/// <summary>
		/// Used as tween callbacks; they do nothing once instance is null.
		/// </summary>
		public void SetInstanceX(float x)
		{
			if (this.instance != null)
			{
				this._instanceSb.SetLocalPositionX(x);
			}
		}

		public void SetInstanceY(float y)
		{
			if (this.instance != null)
			{
				this._instanceSb.SetLocalPositionY(y);
			}
		}

		public void SetOpacity(float a)
		{
			if (this.instance != null)
			{
				CogUtil.SetRecursiveOpacity(this.instance, a);
			}
		}

		public override void EventEnd()
		{
			// Nothing to end if the arrow was never shown or has already been destroyed.
			if (this.instance == null)
			{
				return;
			}
			CogScaleTransformBehavior component = this.instance.GetComponent<CogScaleTransformBehavior>();
			if (this.FadeOut)
			{
				component.StartCoroutine(CogUtil.TweenFloat(new CogUtil.SetFloatMethod(this.SetOpacity), 1f, 0f, CogTutorialAbilityFunction.FADE_TIME, 0f));
				// Destruction waits FADE_TIME plus 0.05 s so the fade tween reaches 0 first.
				component.StartCoroutine(this.DestroyArrow(CogTutorialAbilityFunction.FADE_TIME + 0.05f));
			}
			else
			{
				this.OnDestroy();
			}
		}

		private IEnumerator DestroyArrow(float waitTime)
		{
			yield return new UnityEngine.WaitForSeconds(waitTime);
			this.OnDestroy();
			yield break;
		}

		public override void OnDestroy()
		{
			// instance is cleared even when Destroy throws, since the error is only logged;
			// pending tweens and bounce steps then see null and stop.
			if (this.instance != null)
			{
				try
				{
					CogUtil.Destroy(this.instance);
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogError("Error destroying ArrowEvent: " + ex.Message);
				}
				this.instance = null;
			}
		}

		public enum ArrowDirection
		{
			Up,
			Down,
			Left,
			Right
		}
	}
}
