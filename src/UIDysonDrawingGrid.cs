/*
 * Draws a wireframe grid over a sphere of adjustable radius and maps rays onto that sphere.
 * InitLineSegs turns the mesh collider's triangles into a deduplicated edge list with per-edge
 * weights. OnCameraPostRender then emits those edges with immediate-mode GL after each render,
 * fading them by facing, by distance to the snapped mouse point and by a latitude limit taken from
 * game history. RaySnap and RayCast turn a ray into a point in the grid's own frame, while
 * LateUpdate passes the latitude and a one-frame highlight flag to the shader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDysonDrawingGrid : MonoBehaviour
{
	public Renderer sr;

	public SphereCollider scl;

	public MeshCollider mcl;

	public bool isGraticule;

	[NonSerialized]
	public bool highlight;

	private float _radius;

	/// <summary>
	/// Segment k occupies entries 2k and 2k+1 here; lineWeights uses the same layout and stores the
	/// same weight in both entries.
	/// </summary>
	private Vector3[] linesegs;

	private float[] lineWeights;

	private int lineseg_cnt;

	private HashSet<int> _tmp_hash;

	private Vector3[] vertices;

	private int[] indices;

	public Material srmat;

	public Material glmat;

	public Color gridColor = Color.white;

	public Color limitColor = Color.white;

	public float radius
	{
		get
		{
			return this._radius;
		}
		set
		{
			this._radius = value;
			base.transform.localScale = Vector3.one * this.radius;
		}
	}

	/// <summary>
	/// Converts between game units and scene scale: a realRadius of 4000 gives a radius and uniform
	/// localScale of 1.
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

	/// <summary>
	/// Works on a copy of the material so that the per-frame SetFloat calls affect only this
	/// renderer.
	/// </summary>
	public void Awake()
	{
		this.sr.sharedMaterial = (this.srmat = UnityEngine.Object.Instantiate<Material>(this.sr.sharedMaterial));
	}

	private void LateUpdate()
	{
		this.srmat.SetFloat("_Latitude", GameMain.history.dysonNodeLatitude);
		this.srmat.SetFloat("_Highlight", this.highlight ? 1f : 0f);
		// The highlight must be set again before every LateUpdate, because it is cleared as soon
		// as the shader has read it.
		this.highlight = false;
	}

	/// <summary>
	/// Must run before drawing; with no mesh collider, lineseg_cnt becomes 0 and OnCameraPostRender
	/// draws nothing.
	/// </summary>
	public void InitLineSegs()
	{
		if (this.mcl != null)
		{
			this._tmp_hash = new HashSet<int>();
			Mesh sharedMesh = this.mcl.sharedMesh;
			Vector3[] vertices = sharedMesh.vertices;
			int[] triangles = sharedMesh.triangles;
			Color[] colors = sharedMesh.colors;
			this.vertices = vertices;
			this.indices = triangles;
			this.linesegs = new Vector3[triangles.Length * 2];
			this.lineWeights = new float[triangles.Length * 2];
			this.lineseg_cnt = 0;
			for (int i = 0; i < triangles.Length; i++)
			{
				// Gives the next corner of the same triangle, wrapping within it: i=5 gives 3 + 0
				// = 3, so the edges are 3-4, 4-5 and 5-3.
				int nextCorner = i / 3 * 3 + (i + 1) % 3;
				int indexA = triangles[i];
				int indexB = triangles[nextCorner];
				if (indexB < indexA)
				{
					int swap = indexA;
					indexA = indexB;
					indexB = swap;
				}
				// Ordering the two indices first means the edge shared by two triangles yields the
				// same key, so it is stored once.
				int edgeKey = indexA << 16 | indexB;
				if (!this._tmp_hash.Contains(edgeKey))
				{
					this._tmp_hash.Add(edgeKey);
					Vector3 pointA = vertices[indexA];
					Vector3 pointB = vertices[indexB];
					// An edge uses the weaker red channel of its two vertex colours, and that
					// value later scales its alpha.
					float weight = Mathf.Min(colors[indexA].r, colors[indexB].r);
					// The graticule keeps only edges whose height barely changes, or whose
					// horizontal projections lie within 0.5 degrees of each other, so only
					// latitude and longitude lines remain.
					if (this.isGraticule)
					{
						if (Mathf.Abs((pointB - pointA).y) > 0.001f)
						{
							Vector3 flatA = pointA;
							Vector3 flatB = pointB;
							flatA.y = 0f;
							flatB.y = 0f;
							if (Mathf.Abs(Vector3.Angle(flatA, flatB)) > 0.5f)
							{
								continue;
							}
						}
					}
					this.linesegs[this.lineseg_cnt * 2] = pointA;
					this.linesegs[this.lineseg_cnt * 2 + 1] = pointB;
					this.lineWeights[this.lineseg_cnt * 2] = weight;
					this.lineWeights[this.lineseg_cnt * 2 + 1] = weight;
					this.lineseg_cnt++;
				}
			}
			this._tmp_hash.Clear();
			this._tmp_hash = null;
		}
		else
		{
			this.linesegs = null;
			this.lineseg_cnt = 0;
		}
	}

	public void OnCameraPostRender(Camera cam, Quaternion rotation)
	{
		// If RaySnap misses, projPoint stays at zero, and low-weight segments then appear only
		// when their first vertex lies within √0.2 ≈ 0.447 of the origin.
		Vector3 projPoint = Vector3.zero;
		this.RaySnap(cam.ScreenPointToRay(Input.mousePosition), out projPoint);
		DebugUtils.DebugDrawPoint(projPoint * this.radius, 0.01f, Color.white);
		Vector3 localPosition = cam.transform.localPosition;
		// Moves the camera position into the grid's unscaled and unrotated frame, where the stored
		// segment points live.
		localPosition /= this.radius;
		localPosition = Maths.QInvRotate(rotation, localPosition);
		if (this.lineseg_cnt <= 0)
		{
			return;
		}
		Color color = this.gridColor;
		Color limitCol = this.limitColor;
		// The sine of the latitude limit, used as a height threshold: a latitude of 30 gives
		// sin(30.49999°) + 0.0001 ≈ 0.5076.
		float latitudeLimit = Mathf.Sin(Mathf.Min(90f, GameMain.history.dysonNodeLatitude + 0.49999f) * 0.017453292f) + 0.0001f;
		GL.PushMatrix();
		GL.MultMatrix(Matrix4x4.Rotate(rotation));
		if (this.glmat.SetPass(0))
		{
			GL.Begin(GL.LINES);
			for (int i = 0; i < this.lineseg_cnt; i++)
			{
				int segIndex = i * 2;
				float proximity = 0f;
				// Heavy edges always show in full; other edges fade with the squared distance from
				// the snap point, so a distance squared of 0.1 gives (0.2 − 0.1) × 6 = 0.6.
				if (this.lineWeights[segIndex] > 0.5f)
				{
					proximity = 1f;
				}
				else
				{
					Vector3 toProj = this.linesegs[segIndex] - projPoint;
					proximity = (0.2f - (toProj.x * toProj.x + toProj.y * toProj.y + toProj.z * toProj.z)) * 6f;
					if (proximity < 0f)
					{
						continue;
					}
				}
				Vector3 toCamera = localPosition - this.linesegs[segIndex];
				// Dot product of the point with the vector to the camera, plus a 0.1 margin;
				// negative values mark the far side of the sphere and are skipped, and the result
				// is capped at 1.
				float facing = toCamera.x * this.linesegs[segIndex].x + toCamera.y * this.linesegs[segIndex].y + toCamera.z * this.linesegs[segIndex].z + 0.1f;
				if (facing >= 0f)
				{
					if (facing > 1f)
					{
						facing = 1f;
					}
					float y = this.linesegs[segIndex].y;
					float y2 = this.linesegs[segIndex + 1].y;
					// An edge goes into limitColor when either endpoint lies beyond the latitude
					// band.
					if (y < -latitudeLimit || y > latitudeLimit || y2 < -latitudeLimit || y2 > latitudeLimit)
					{
						float limitAlpha = this.lineWeights[segIndex] * facing * proximity * proximity;
						limitCol.a = limitAlpha;
						GL.Color(limitCol);
						// The GL matrix only rotates, so the scale by _radius is applied to each
						// vertex here.
						GL.Vertex3(this.linesegs[segIndex].x * this._radius, y * this._radius, this.linesegs[segIndex].z * this._radius);
						GL.Vertex3(this.linesegs[segIndex + 1].x * this._radius, y2 * this._radius, this.linesegs[segIndex + 1].z * this._radius);
					}
					else
					{
						float gridAlpha = this.lineWeights[segIndex] * facing * proximity * proximity;
						color.a = gridAlpha;
						GL.Color(color);
						GL.Vertex3(this.linesegs[segIndex].x * this._radius, y * this._radius, this.linesegs[segIndex].z * this._radius);
						GL.Vertex3(this.linesegs[segIndex + 1].x * this._radius, y2 * this._radius, this.linesegs[segIndex + 1].z * this._radius);
					}
				}
			}
			GL.End();
		}
		GL.PopMatrix();
	}

	/// <summary>
	/// Only the ray origin is divided by the radius. The sphere collider yields a unit direction,
	/// the mesh collider yields its nearest triangle corner, and a grid with neither returns false
	/// with a zero snap.
	/// </summary>
	public bool RaySnap(Ray lookRay, out Vector3 snap)
	{
		lookRay.origin /= this.radius;
		snap = Vector3.zero;
		if (this.scl != null)
		{
			RaycastHit raycastHit;
			bool hit = this.scl.Raycast(lookRay, out raycastHit, 200f);
			if (hit)
			{
				snap = base.transform.InverseTransformPoint(raycastHit.point);
				snap.Normalize();
			}
			return hit;
		}
		if (this.mcl != null)
		{
			RaycastHit raycastHit;
			bool meshHit = this.mcl.Raycast(lookRay, out raycastHit, 200f);
			if (meshHit)
			{
				Vector3 barycentricCoordinate = raycastHit.barycentricCoordinate;
				int triangleIndex = raycastHit.triangleIndex;
				// Picks the corner with the largest barycentric weight; a tie goes to the first
				// corner, then to the second.
				if (barycentricCoordinate.x >= barycentricCoordinate.y && barycentricCoordinate.x >= barycentricCoordinate.z)
				{
					snap = this.vertices[this.indices[triangleIndex * 3]];
				}
				else if (barycentricCoordinate.y > barycentricCoordinate.x && barycentricCoordinate.y >= barycentricCoordinate.z)
				{
					snap = this.vertices[this.indices[triangleIndex * 3 + 1]];
				}
				else
				{
					snap = this.vertices[this.indices[triangleIndex * 3 + 2]];
				}
			}
			return meshHit;
		}
		return false;
	}

	/// <summary>
	/// Intersects an analytic sphere of layerRadius × 0.00025 centred at the origin and returns the
	/// hit as a unit vector in the frame given by rotation.
	/// </summary>
	public bool RayCast(Ray lookRay, Quaternion rotation, float layerRadius, out Vector3 castPoint, bool front = true)
	{
		float radius = (float)((double)layerRadius * 0.00025);
		castPoint = Vector3.zero;
		if (front)
		{
			RCHCPU frontHit;
			bool hit = Phys.RayCastSphere(lookRay.origin, lookRay.direction, 200f, Vector3.zero, radius, out frontHit);
			// A hit at distance zero counts as a miss.
			if (frontHit.dist == 0f)
			{
				hit = false;
			}
			if (hit)
			{
				castPoint = Quaternion.Inverse(rotation) * frontHit.point;
				castPoint.Normalize();
			}
			return hit;
		}
		RCHCPU backHit;
		// Starts 100 units along the ray and casts backward, so the intersection found is the one
		// on the far side.
		bool hitBack = Phys.RayCastSphere(lookRay.GetPoint(100f), -lookRay.direction, 100f, Vector3.zero, radius, out backHit);
		if (backHit.dist == 0f)
		{
			hitBack = false;
		}
		if (hitBack)
		{
			castPoint = Quaternion.Inverse(rotation) * backHit.point;
			castPoint.Normalize();
		}
		return hitBack;
	}

	/// <summary>
	/// The collider objects follow this component's enabled state.
	/// </summary>
	private void OnEnable()
	{
		if (this.scl != null)
		{
			this.scl.gameObject.SetActive(true);
		}
		if (this.mcl != null)
		{
			this.mcl.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		if (this.scl != null)
		{
			this.scl.gameObject.SetActive(false);
		}
		if (this.mcl != null)
		{
			this.mcl.gameObject.SetActive(false);
		}
	}
}
