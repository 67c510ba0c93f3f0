/*
 * A ScriptableObject asset that holds built-in prefabs, materials, meshes, textures, colours and
 * gradients. Game code reaches it through Configs.builtin, which is null while no Configs instance
 * is alive. Several prefab fields are also assigned from Resources by the host at start-up, before
 * the game object is made.
 */
using System;
using UnityEngine;

public class BuiltinConfig : ScriptableObject
{
	public BlackHoleHandler blackHolePrefab;

	public BoxCollider boxColliderPrefab;

	public CapsuleCollider capsuleColliderPrefab;

	public SphereCollider sphereColliderPrefab;

	/// <summary>
	/// The host sets this from Gizmos/Box Gizmo, and circleGizmoPrefab from Gizmos/Circle Gizmo.
	/// </summary>
	public BoxGizmo boxGizmoPrefab;

	public BuildingGizmo buildingGizmoPrefab;

	public CircleGizmo circleGizmoPrefab;

	public LineGizmo lineGizmoPrefab;

	public RTSTargetGizmo rtsTargetGizmoPrefab;

	public GeneralGizmo[] generalGizmoPrefabs;

	public VFSailEffect sailEffectPrefab;

	public VFWarpEffect warpEffectPrefab;

	public UIItemTip uiItemTipPrefab;

	/// <summary>
	/// The host loads this from UI/UIButtonTip before the game object is created.
	/// </summary>
	public UIButtonTip uiButtonTipPrefab;

	public AudioSource generalAudioSourcePrefab;

	/// <summary>
	/// The host loads this from Effects/Space Capsule after the game object is created.
	/// </summary>
	public SpaceCapsule spaceCapsulePrefab;

	public Material boxGizmoMat;

	public Material cargoMat;

	public Material circleGizmoMat;

	public Material entitySignMat;

	public Material lineGizmoMat;

	public Material mechaDroneMat;

	public Material powerSystemConnMat;

	public Material powerSystemConnMat2;

	public Material powerSystemConsumerMat;

	public Material powerSystemGenMat;

	public Material powerSystemNodeMat;

	public Material previewGizmoMat;

	public Material previewGizmoMat_Inserter;

	public Material sailBulletMaterial;

	public Material solarSailMaterialFar;

	public Material solarSailMaterialNear;

	public Material[] solidGizmoMats;

	public Mesh cargoMesh;

	public Mesh mechaDroneMesh;

	public Mesh solarSailMesh;

	public Mesh[] solidGizmoMeshes;

	public Mesh[] beltMesh;

	public Material[] beltMat;

	public Texture[] circleTextures;

	public Texture[] lineTextures;

	public Color[] gizmoColors;

	public Gradient dysonSphereSunColors;

	public Gradient dysonSphereEmissionColors;
}
