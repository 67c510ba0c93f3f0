/*
 * Marks one Dyson node while the shell brush hovers near it, following the node as the layer
 * rotates and fading its tweeners in or out when the brush asks. Activation runs OnEnable, which
 * starts the fade-in and places the gizmo. Deactivation runs OnDisable, which resets the tweeners
 * and clears the node so LateUpdate stops moving it.
 */
using GALRIDOR;
using UnityEngine;

public class UIDysonNodeHoverGizmo : MonoBehaviour
{
	/// <summary>
	/// An inactive gizmo is left alone; otherwise every tweener plays toward zero from its current
	/// point.
	/// </summary>
	public void FadeOut()
	{
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		foreach (Tweener tweener in this.tweeners)
		{
			tweener.Play1To0Continuing();
		}
	}

	/// <summary>
	/// If the object is inactive, activating it lets OnEnable start the fade from zero. If it is
	/// still active, perhaps mid fade-out, the tweeners are re-enabled and continue back toward
	/// one.
	/// </summary>
	public void FadeIn(DysonSphereLayer _layer, DysonNode _node)
	{
		this.layer = _layer;
		this.node = _node;
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
			return;
		}
		foreach (Tweener tweener in this.tweeners)
		{
			tweener.enabled = true;
			tweener.Play0To1Continuing();
		}
	}

	private void OnEnable()
	{
		foreach (Tweener tweener in this.tweeners)
		{
			tweener.Play0To1();
		}
		if (this.node != null && this.layer != null)
		{
			base.transform.localPosition = this.layer.currentRotation * this.node.pos * 0.00025f;
			base.transform.localRotation = Maths.SphericalRotation(base.transform.localPosition, 0f);
		}
	}

	private void OnDisable()
	{
		foreach (Tweener tweener in this.tweeners)
		{
			tweener.normalizedTime = 0f;
			tweener.enabled = false;
		}
		this.node = null;
		this.layer = null;
	}

	public void SetColor(Color color)
	{
		foreach (MeshRenderer meshRenderer in this.mrs)
		{
			meshRenderer.material.SetColor("_TintColor", color);
		}
	}

	/// <summary>
	/// Keeps the gizmo on its node as the layer rotates and passes a spin angle that grows by 60
	/// per second of elapsed time.
	/// </summary>
	private void LateUpdate()
	{
		this.time += Time.deltaTime;
		if (this.node != null && this.layer != null)
		{
			base.transform.localPosition = this.layer.currentRotation * this.node.pos * 0.00025f;
			base.transform.localRotation = Maths.SphericalRotation(base.transform.localPosition, this.time * 60f);
		}
	}

	public MeshRenderer[] mrs;

	public DysonSphereLayer layer;

	public DysonNode node;

	public Tweener[] tweeners;

	private float time;
}
