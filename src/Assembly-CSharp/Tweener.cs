using System;
using UnityEngine;

public class Tweener : MonoBehaviour
{
	public void Play0To1()
	{
		this.normalizedTime = 0f;
		this.direction = 1;
		this.Apply();
	}

	public void Play1To0()
	{
		this.normalizedTime = 1f;
		this.direction = -1;
		this.Apply();
	}

	private void Update()
	{
		if (this.direction == 0)
		{
			return;
		}
		float num = (this.duration > 0f) ? (Time.deltaTime / this.duration) : 1f;
		this.normalizedTime = Mathf.Clamp01(this.normalizedTime + num * (float)this.direction);
		this.Apply();
		if (this.normalizedTime <= 0f || this.normalizedTime >= 1f)
		{
			this.direction = 0;
		}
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

	private int direction;
}
