/*
 * A Tweener that lerps a RectTransform's sizeDelta from from to to by t, and does nothing on a
 * plain Transform.
 */
using System;
using UnityEngine;

namespace GALRIDOR
{
	public class TweenSizeDelta : Tweener
	{
		protected override void OnTween(float t)
		{
			RectTransform rectTransform = base.transform as RectTransform;
			if (rectTransform != null)
			{
				rectTransform.sizeDelta = Vector2.Lerp(this.from, this.to, t);
			}
		}

		public Vector2 from;

		public Vector2 to;
	}
}
