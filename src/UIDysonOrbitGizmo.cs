/*
 * Displays one orbit: a 60-point unit circle line, a swarm area mesh and an optional layer sphere,
 * all sized by scaling the transform. _OnCreate gives each renderer its own material copy and
 * builds the circle, and _OnDestroy releases those copies. The index, radius, rotation and state
 * setters push values into orbitMaterial, so they can be used only after _OnCreate.
 */
using System;
using UnityEngine;

public class UIDysonOrbitGizmo : ManualBehaviour
{
	[SerializeField]
	public LineRenderer orbitLine;

	[SerializeField]
	public MeshRenderer swarmArea;

	[SerializeField]
	public MeshRenderer layerSphere;

	[NonSerialized]
	public Material orbitMaterial;

	[NonSerialized]
	public Material swarmAreaMaterial;

	[NonSerialized]
	public Material layerMaterial;

	public Color[] orbitColors;

	public Color[] swarmColors;

	public Color[] layerColors;

	private int _index;

	private float _radius;

	private int _state;

	public int index
	{
		get
		{
			return this._index;
		}
		set
		{
			this._index = value;
			// Each orbit gets its own stencil value, offset by 100.
			this.orbitMaterial.SetInt("_Stencil", 100 + this._index);
		}
	}

	public float radius
	{
		get
		{
			return this._radius;
		}
		set
		{
			this._radius = value;
			this.orbitMaterial.SetFloat("_Radius", this.radius);
			base.transform.localScale = Vector3.one * this.radius;
		}
	}

	/// <summary>
	/// A realRadius of 4000 gives a scene radius of 1.
	/// </summary>
	public double realRadius
	{
		get
		{
			return (double)this._radius / 0.00025;
		}
		set
		{
			this.radius = (float)(value * 0.00025);
		}
	}

	public Quaternion rotation
	{
		get
		{
			return base.transform.rotation;
		}
		set
		{
			base.transform.rotation = value;
			this.orbitMaterial.SetVector("_Rotation", new Vector4(value.x, value.y, value.z, value.w));
		}
	}

	/// <summary>
	/// Selects colours cyclically: with three orbit colours, state 4 uses entry 1. Line colour A is
	/// a 15% dimmed version of colour B, and the layer tint is skipped when there is no layer
	/// sphere.
	/// </summary>
	public int state
	{
		get
		{
			return this._state;
		}
		set
		{
			this._state = value;
			if (this.orbitColors != null && this.orbitColors.Length > 0)
			{
				this.orbitMaterial.SetColor("_LineColorA", this.orbitColors[this._state % this.orbitColors.Length] * 0.15f);
				this.orbitMaterial.SetColor("_LineColorB", this.orbitColors[this._state % this.orbitColors.Length]);
			}
			if (this.swarmColors != null && this.swarmColors.Length > 0)
			{
				this.swarmAreaMaterial.SetColor("_TintColor", this.swarmColors[this._state % this.swarmColors.Length]);
			}
			if (this.layerColors != null && this.layerColors.Length > 0 && this.layerMaterial != null)
			{
				this.layerMaterial.SetColor("_TintColor", this.layerColors[this._state % this.layerColors.Length]);
			}
		}
	}

	/// <summary>
	/// Copies the materials so that per-gizmo settings don't change other renderers that share the
	/// originals.
	/// </summary>
	protected override void _OnCreate()
	{
		this.orbitMaterial = UnityEngine.Object.Instantiate<Material>(this.orbitLine.sharedMaterial);
		this.orbitLine.sharedMaterial = this.orbitMaterial;
		this.swarmAreaMaterial = UnityEngine.Object.Instantiate<Material>(this.swarmArea.sharedMaterial);
		this.swarmArea.sharedMaterial = this.swarmAreaMaterial;
		if (this.layerSphere != null)
		{
			this.layerMaterial = UnityEngine.Object.Instantiate<Material>(this.layerSphere.sharedMaterial);
			this.layerSphere.sharedMaterial = this.layerMaterial;
		}
		if (this.orbitLine.positionCount != 60)
		{
			this.orbitLine.positionCount = 60;
		}
		for (int i = 0; i < 60; i++)
		{
			// Steps of 6 degrees, so the 60 points close the full circle in the XZ plane.
			float angle = (float)i * 0.017453292f * 6f;
			Vector3 position = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
			this.orbitLine.SetPosition(i, position);
		}
		this.orbitLine.widthMultiplier = 0.1f;
	}

	/// <summary>
	/// Destroys only the copies made in _OnCreate; the shared originals stay as they are.
	/// </summary>
	protected override void _OnDestroy()
	{
		if (this.orbitMaterial != null)
		{
			UnityEngine.Object.Destroy(this.orbitMaterial);
			this.orbitMaterial = null;
		}
		if (this.swarmAreaMaterial != null)
		{
			UnityEngine.Object.Destroy(this.swarmAreaMaterial);
			this.swarmAreaMaterial = null;
		}
		if (this.layerMaterial != null)
		{
			UnityEngine.Object.Destroy(this.layerMaterial);
			this.layerMaterial = null;
		}
	}
}
