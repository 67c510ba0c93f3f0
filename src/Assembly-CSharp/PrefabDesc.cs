/*
 * Describes a building prefab's rendering, selection, audio and gameplay settings, most of them
 * starting at the shown defaults. ReadPrefab fills only the belt, splitter, tank, assembler,
 * animation and audio fields from descriptor components found on a prefab object; all other fields
 * keep their values.
 */
using System;
using UnityEngine;

public class PrefabDesc
{
	/// <summary>
	/// A single shared instance, so changing its fields affects every reference to it.
	/// </summary>
	public static PrefabDesc none = new PrefabDesc();

	public int modelIndex;

	public bool hasObject;

	public int lodCount;

	public Mesh[] lodMeshes;

	public Material[][] lodMaterials;

	public VertaBuffer[] lodVertas;

	public float[] lodDistances = new float[]
	{
		150f,
		300f,
		1000f,
		2000f
	};

	public float cullingHeight = 70f;

	public int startInstCapacity = 256;

	public int batchCapacity = 256;

	public int minimapType;

	public float signHeight = 2f;

	public float signSize = 1f;

	public float anim_prepare_length;

	public float anim_working_length;

	public Vector3 selectCenter;

	public Vector3 selectSize = new Vector3(1f, 1f, 1f);

	public float selectAlpha = 1f;

	public float selectDistance = 35f;

	public ColliderData[] colliders;

	public ColliderData buildCollider;

	public bool hasAudio;

	public int audioProtoId0;

	public int audioProtoId1;

	public int audioProtoId2;

	public int audioLogic;

	public float audioRadius0;

	public float audioRadius1;

	public float audioFalloff;

	public float audioVolume;

	public float audioPitch;

	public float audioDoppler;

	/// <summary>
	/// Empty arrays rather than null, so Length can be read without a null check.
	/// </summary>
	public Pose[] insertPoses = new Pose[0];

	public Pose[] slotPoses = new Pose[0];

	public bool multiLevel;

	public bool multiLevelAllowInserter;

	public bool isBelt;

	public bool isSplitter;

	public bool isInserter;

	public bool isAssembler;

	public bool isLab;

	public bool isStorage;

	public bool isTank;

	public bool isStation;

	public bool isStellarStation;

	public int stationMaxItemCount;

	public int stationMaxDroneCount;

	public int stationMaxShipCount;

	public long stationMaxEnergyAcc;

	public bool isEjector;

	public bool isSilo;

	public bool isFractionate;

	public bool isMonster;

	public bool isPowerGen;

	public bool isPowerConsumer;

	public bool isPowerNode;

	public bool isPowerExchanger;

	public bool isAccumulator;

	public bool isPowerCharger;

	public bool gammaRayReceiver;

	public bool photovoltaic;

	public bool windForcedPower;

	public int beltSpeed;

	public int assemblerSpeed;

	public ERecipeType assemblerRecipeType;

	public EMinerType minerType;

	public int minerPeriod;

	public int inserterSTT;

	public int inserterDelay;

	public bool inserterCanStack;

	public int inserterStackSize = 1;

	public int storageCol;

	public int storageRow;

	public int fluidStorageCount;

	public long workEnergyPerTick;

	public long idleEnergyPerTick;

	public long genEnergyPerTick;

	public long useFuelPerTick;

	public int fuelMask;

	public int powerCatalystId;

	public int powerProductId;

	public long powerProductHeat;

	public Vector3 powerPoint;

	public float powerConnectDistance;

	public float powerCoverRadius;

	public long inputEnergyPerTick;

	public long outputEnergyPerTick;

	public long maxAcuEnergy;

	public long exchangeEnergyPerTick;

	public long maxExcEnergy;

	public int emptyId;

	public int fullId;

	public int fracNeedMaxCnt;

	public int fracProductMaxCnt;

	public int fracOriProductMaxCnt;

	public float ejectorPivotY;

	public float ejectorMuzzleY;

	public int ejectorChargeFrame;

	public int ejectorColdFrame;

	public int ejectorBulletId;

	public int siloChargeFrame;

	public int siloColdFrame;

	public int siloBulletId;

	public float labAssembleSpeed;

	public void ReadPrefab(GameObject _prefab)
	{
		// A null prefab leaves every field as it was.
		if (_prefab == null)
		{
			return;
		}
		// Passing true also finds descriptors on inactive child objects.
		BeltDesc beltDesc = _prefab.GetComponentInChildren<BeltDesc>(true);
		SplitterDesc splitterDesc = _prefab.GetComponentInChildren<SplitterDesc>(true);
		TankDesc tankDesc = _prefab.GetComponentInChildren<TankDesc>(true);
		AssemblerDesc assemblerDesc = _prefab.GetComponentInChildren<AssemblerDesc>(true);
		AnimDesc animDesc = _prefab.GetComponentInChildren<AnimDesc>(true);
		AudioDesc audioDesc = _prefab.GetComponentInChildren<AudioDesc>(true);
		// The is-flags are reset whenever a descriptor is missing, but beltSpeed,
		// fluidStorageCount and the assembler fields keep their earlier values in that case.
		this.isBelt = (beltDesc != null);
		if (this.isBelt)
		{
			this.beltSpeed = beltDesc.speed;
		}
		this.isSplitter = (splitterDesc != null);
		this.isTank = (tankDesc != null);
		if (this.isTank)
		{
			this.fluidStorageCount = tankDesc.fluidStorageCount;
		}
		this.isAssembler = (assemblerDesc != null);
		if (this.isAssembler)
		{
			// Speed is stored as an int in ten-thousandths; e.g. speedf 0.75 gives 7500 and 1.5
			// gives 15000.
			this.assemblerSpeed = Mathf.RoundToInt(assemblerDesc.speedf * 10000f);
			this.assemblerRecipeType = assemblerDesc.recipeType;
		}
		// Animation lengths are overwritten only when an AnimDesc exists, and no flag records
		// whether one was found.
		if (animDesc != null)
		{
			this.anim_prepare_length = animDesc.prepare_length;
			this.anim_working_length = animDesc.working_length;
		}
		this.hasAudio = (audioDesc != null);
		if (this.hasAudio)
		{
			// Each clip name becomes an audio prototype id, with 0 for an empty or unknown name.
			this.audioProtoId0 = PrefabDesc.AudioProtoId(audioDesc.audio0);
			this.audioProtoId1 = PrefabDesc.AudioProtoId(audioDesc.audio1);
			this.audioProtoId2 = PrefabDesc.AudioProtoId(audioDesc.audio2);
			this.audioLogic = audioDesc.logic;
			this.audioRadius0 = audioDesc.radius0;
			this.audioRadius1 = audioDesc.radius1;
			this.audioFalloff = audioDesc.falloff;
			this.audioVolume = audioDesc.volume;
			this.audioPitch = audioDesc.pitch;
			this.audioDoppler = audioDesc.doppler;
		}
	}

	/// <summary>
	/// Scans LDB.audios.dataArray in order and returns the ID of the first entry whose Name matches
	/// exactly; that table must be loaded whenever a non-empty name is passed.
	/// </summary>
	private static int AudioProtoId(string audioName)
	{
		if (!string.IsNullOrEmpty(audioName))
		{
			AudioProto[] dataArray = LDB.audios.dataArray;
			for (int i = 0; i < dataArray.Length; i++)
			{
				if (dataArray[i].Name == audioName)
				{
					return dataArray[i].ID;
				}
			}
		}
		return 0;
	}
}
