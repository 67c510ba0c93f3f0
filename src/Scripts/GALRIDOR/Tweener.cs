/*
 * Moves normalizedTime between 0 and 1 each frame while enabled and passes it to OnTween, which by
 * default sets a CanvasGroup's alpha. Play0To1 and Play1To0 also jump to their start and apply at
 * once, while the Continuing forms go on from the current time.
 */
using System;
using UnityEngine;

namespace GALRIDOR
{
	public class Tweener : MonoBehaviour
	{
		public void Play0To1()
		{
			this.normalizedTime = 0f;
			this.Play0To1Continuing();
			this.Apply();
		}

		public void Play1To0()
		{
			this.normalizedTime = 1f;
			this.Play1To0Continuing();
			this.Apply();
		}

		public void Play0To1Continuing()
		{
			this.direction = 1;
			base.enabled = true;
		}

		public void Play1To0Continuing()
		{
			this.direction = -1;
			base.enabled = true;
		}

		private void Update()
		{
			float num = (this.timeMode == TimeMode.Unscaled) ? Time.unscaledDeltaTime : Time.deltaTime;
			float num2 = this.normalizedTime + ((this.duration > 0f) ? (num / this.duration) : 1f) * (float)this.direction;
			bool flag = num2 >= 1f;
			// At either end the tween clamps and disables itself when wrapMode is Clamp, when
			// playMode is BothStop, or when playMode is the stop mode for the end reached.
			if ((flag || num2 <= 0f) && (this.wrapMode == WrapMode.Clamp || this.playMode == PlayMode.BothStop || this.playMode == (flag ? PlayMode.StopWhenForwardToEnding : PlayMode.StopWhenBackToBeginning)))
			{
				num2 = (flag ? 1f : 0f);
				base.enabled = false;
			}
			else if (flag || num2 <= 0f)
			{
				if (this.wrapMode == WrapMode.Loop)
				{
					// Loop keeps only the fraction: 1.25 becomes 0.25 and -0.25 becomes 0.75, with
					// the direction kept.
					num2 -= Mathf.Floor(num2);
				}
				else
				{
					// Other wrap modes reflect and reverse, so 1.2 becomes 0.8 and -0.1 becomes
					// 0.1.
					num2 = (flag ? (2f - num2) : (-num2));
					this.direction = -this.direction;
				}
			}
			this.normalizedTime = num2;
			this.Apply();
		}

		protected virtual void OnTween(float t)
		{
			CanvasGroup component = base.GetComponent<CanvasGroup>();
			if (component != null)
			{
				component.alpha = t;
			}
		}

		private void Apply()
		{
			this.OnTween(this.normalizedTime);
		}

		public float duration = 0.3f;

		public float normalizedTime;

		public WrapMode wrapMode;

		public PlayMode playMode = PlayMode.BothStop;

		public TimeMode timeMode;

		private int direction = 1;
	}
}
