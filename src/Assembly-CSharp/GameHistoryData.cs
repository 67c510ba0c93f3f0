/*
 * Tracks research and unlocks for one game: a state per tech, sets of unlocked recipes, items,
 * tutorials and feature keys, an eight-slot research queue, and the upgrade values that tech
 * functions change. UnlockTech drives the cascade: it unlocks the tech's recipes and their result
 * items, applies each function, grants items and notifies listeners. AddTechHash feeds progress
 * into the tech at the front of the queue, unlocking and dequeuing it when full. Init must run
 * before SetForNewGame or Import, which fill the collections it creates. Export and Import share
 * one field order, with a version that gates the later fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class GameHistoryData
{
	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.techStates = new Dictionary<int, TechState>();
		this.recipeUnlocked = new HashSet<int>();
		this.itemUnlocked = new HashSet<int>();
		this.featureKeys = new HashSet<int>();
		this.tutorialUnlocked = new HashSet<int>();
		// Eight slots; 0 marks an empty slot, and entries are kept packed at the front.
		this.techQueue = new int[8];
		this.techQueuePaused = false;
		TechProto[] dataArray = LDB.techs.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (dataArray[i] != null)
			{
				// Every tech starts locked at its proto's level, with no hash uploaded.
				this.techStates[dataArray[i].ID] = new TechState(false, dataArray[i].Level, dataArray[i].MaxLevel, 0L, dataArray[i].HashNeeded);
			}
		}
	}

	public void SetForNewGame()
	{
		this.solarSailLife = 90f;
		this.solarEnergyLossRate = 0.7f;
		this.useIonLayer = false;
		this.inserterStackCount = 1;
		this.miningCostRate = 1f;
		this.miningSpeedScale = 1f;
		this.techSpeed = 1f;
		this.universeMatrixPointUploaded = 0L;
		this.universeObserveLevel = 0;
		this.dysonSphereSystemUnlocked = false;
		this.dysonNodeLatitude = 15f;
		this.storageLevel = 1;
		this.labLevel = 3;
		this.logisticDroneSpeedModified = 8f;
		this.logisticDroneCarries = 25;
		this.logisticShipSailSpeedModified = 400f;
		this.logisticShipWarpDrive = false;
		this.logisticShipWarpSpeedModified = 1200000f;
		this.logisticShipCarries = 200;
		this.autoManageLabItems = true;
		// Tech 1 is unlocked only when it exists in the table.
		TechProto techProto = LDB.techs.Select(1);
		if (techProto != null)
		{
			this.UnlockTech(1);
		}
		ItemProto[] items = LDB.items.dataArray;
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].Type == EItemType.Resource)
			{
				this.itemUnlocked.Add(items[i].ID); // what the mecha gathers needs no research
			}
		}
	}

	public void UnlockTech(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return;
		}
		// Unknown ids are ignored. The state is written back into the dictionary, with its hash
		// set to the full amount so it reads as complete.
		TechState techState = this.TechState(techId);
		techState.unlocked = true;
		techState.hashUploaded = techState.hashNeeded;
		this.techStates[techId] = techState;
		for (int i = 0; i < techProto.UnlockRecipes.Length; i++)
		{
			this.UnlockRecipe(techProto.UnlockRecipes[i]);
		}
		for (int j = 0; j < techProto.UnlockFunctions.Length; j++)
		{
			// UnlockValues and AddItemCounts are read at the same positions as UnlockFunctions and
			// AddItems.
			this.UnlockTechFunction(techProto.UnlockFunctions[j], techProto.UnlockValues[j], techState.curLevel);
		}
		for (int k = 0; k < techProto.AddItems.Length; k++)
		{
			this.GainTechAwards(techProto.AddItems[k], techProto.AddItemCounts[k]);
		}
		this.NotifyTechUnlock(techId, techState.curLevel);
	}

	public TechState TechState(int techId)
	{
		TechState result;
		if (this.techStates.TryGetValue(techId, out result))
		{
			return result;
		}
		// An id not in the dictionary gives the default state.
		return default(TechState);
	}

	public bool TechUnlocked(int techId)
	{
		return this.TechState(techId).unlocked;
	}

	public bool RecipeUnlocked(int recipeId)
	{
		return this.recipeUnlocked.Contains(recipeId);
	}

	public bool ItemUnlocked(int itemId)
	{
		return this.itemUnlocked.Contains(itemId);
	}

	public void UnlockRecipe(int recipeId)
	{
		// The scenario hears about a recipe only the first time it is added; its result items are
		// added on every call, which changes nothing on repeats.
		if (this.recipeUnlocked.Add(recipeId) && GameMain.gameScenario != null)
		{
			GameMain.gameScenario.NotifyOnUnlockRecipe(recipeId);
		}
		RecipeProto recipeProto = LDB.recipes.Select(recipeId);
		if (recipeProto != null)
		{
			for (int i = 0; i < recipeProto.Results.Length; i++)
			{
				this.itemUnlocked.Add(recipeProto.Results[i]);
			}
		}
	}

	public void UnlockTechFunction(int func, double value, int level)
	{
		// Unknown function numbers do nothing. Some cases add, some multiply and some keep the
		// maximum: case 16 at 0.9 applied twice turns 0.7 into 0.567, while case 2 never lowers
		// the level. Cases 1, 2 and 6 change the main player's mecha.
		switch (func)
		{
		case 1:
			this.gameData.mainPlayer.mecha.coreEnergyCap += value;
			this.gameData.mainPlayer.mecha.coreLevel++;
			break;
		case 2:
			this.gameData.mainPlayer.mecha.thrusterLevel = Math.Max(this.gameData.mainPlayer.mecha.thrusterLevel, (int)value);
			break;
		case 3:
			this.universeObserveLevel = Math.Max(this.universeObserveLevel, (int)value);
			break;
		case 4:
			this.dysonSphereSystemUnlocked = true;
			break;
		case 5:
			this.logisticShipWarpDrive = true;
			break;
		case 6:
			this.gameData.mainPlayer.mecha.maxSailSpeed += (float)value;
			break;
		case 15:
			this.solarSailLife += (float)value;
			break;
		case 16:
			this.solarEnergyLossRate *= (float)value;
			break;
		case 17:
			this.useIonLayer = (value > 0.0);
			break;
		case 18:
			// The value is rounded to the nearest whole number, so 1.0 and 0.6 each add 1.
			this.inserterStackCount += (int)(value + 0.5);
			break;
		case 20:
			this.miningCostRate *= (float)value;
			break;
		case 21:
			this.miningSpeedScale += (float)value;
			break;
		case 22:
			this.techSpeed += (float)value;
			break;
		}
	}

	public void GainTechAwards(int itemId, int count)
	{
		// Awards are dropped silently when there is no player or package.
		if (this.gameData != null && this.gameData.mainPlayer != null && this.gameData.mainPlayer.package != null)
		{
			this.gameData.mainPlayer.package.AddItemStacked(itemId, count);
		}
	}

	public void NotifyTechUnlock(int techId, int level)
	{
		// The event gets the tech id and level first, then the scenario is told.
		if (this.onTechUnlocked != null)
		{
			this.onTechUnlocked(techId, level);
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.NotifyOnUnlockTech(techId);
		}
	}

	public bool TutorialUnlocked(int tutorialId)
	{
		return this.tutorialUnlocked.Contains(tutorialId);
	}

	public void UnlockTutorial(int tutorialId)
	{
		this.tutorialUnlocked.Add(tutorialId);
	}

	public bool HasFeatureKey(int featureId)
	{
		return this.featureKeys.Contains(featureId);
	}

	public void RegFeatureKey(int featureId)
	{
		this.featureKeys.Add(featureId);
	}

	public void UnregFeatureKey(int featureId)
	{
		this.featureKeys.Remove(featureId);
	}

	public void MarkItemBuilt(int itemId)
	{
		this.RegFeatureKey(itemId);
	}

	public int currentTech
	{
		get
		{
			// 0 while paused or when the queue is empty.
			return this.techQueuePaused ? 0 : this.techQueue[0];
		}
	}

	public int techQueueLength
	{
		get
		{
			int num = 0;
			// Counts filled slots up to the first 0.
			while (num < this.techQueue.Length && this.techQueue[num] > 0)
			{
				num++;
			}
			return num;
		}
	}

	public bool TechInQueue(int techId)
	{
		return this.TechQueuedCount(techId) > 0;
	}

	public int TechQueuedCount(int techId)
	{
		int num = 0;
		// The same tech may fill several slots; CanEnqueueTechIgnoreFull allows up to its
		// remaining levels.
		for (int i = 0; i < this.techQueue.Length; i++)
		{
			if (this.techQueue[i] == techId)
			{
				num++;
			}
		}
		return num;
	}

	public bool PreTechUnlocked(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return false;
		}
		// All explicit pre-techs must be unlocked: a tech with none passes, and an unknown id
		// fails.
		for (int i = 0; i < techProto.preTechArray.Length; i++)
		{
			if (!this.TechUnlocked(techProto.preTechArray[i].ID))
			{
				return false;
			}
		}
		return true;
	}

	public int ImplicitPreTechRequired(int techId)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null)
		{
			return 0;
		}
		// Returns the first implicit pre-tech that is neither unlocked nor queued, or 0; such a
		// pre-tech is never queued automatically, because TechsToEnqueue refuses the tech instead.
		for (int i = 0; i < techProto.PreTechsImplicit.Length; i++)
		{
			int preId = techProto.PreTechsImplicit[i];
			if (!this.TechUnlocked(preId) && !this.TechInQueue(preId))
			{
				return preId;
			}
		}
		return 0;
	}

	// techId with the locked pre-techs that it waits for, pre-techs first, as enqueueing it queues them; false if one of them can't be researched
	private bool TechsToEnqueue(int techId, List<int> list)
	{
		TechProto techProto = LDB.techs.Select(techId);
		if (techProto == null || !techProto.Published || this.TechUnlocked(techId) || this.ImplicitPreTechRequired(techId) > 0)
		{
			return false;
		}
		for (int i = 0; i < techProto.preTechArray.Length; i++)
		{
			int preId = techProto.preTechArray[i].ID;
			// Locked, unqueued pre-techs are added recursively ahead of the tech, and the list
			// check keeps a shared pre-tech from appearing twice. For C needing B needing A, none
			// queued, the list becomes A, B, C.
			if (!this.TechUnlocked(preId) && !this.TechInQueue(preId) && !list.Contains(preId) && !this.TechsToEnqueue(preId, list))
			{
				return false;
			}
		}
		list.Add(techId);
		return true;
	}

	public bool CanEnqueueTechIgnoreFull(int techId)
	{
		TechState techState = this.TechState(techId);
		// Ignores free space but allows at least one copy; at level 2 of 5, up to three copies may
		// be queued.
		int levelsLeft = Math.Max(1, techState.maxLevel - techState.curLevel);
		return this.TechQueuedCount(techId) < levelsLeft && this.TechsToEnqueue(techId, new List<int>());
	}

	public bool CanEnqueueTech(int techId)
	{
		List<int> list = new List<int>();
		// Also needs room: with 6 slots used and a list of A, B, C, 9 exceeds 8 and the tech is
		// refused.
		return this.CanEnqueueTechIgnoreFull(techId) && this.TechsToEnqueue(techId, list) && this.techQueueLength + list.Count <= this.techQueue.Length;
	}

	public bool EnqueueTech(int techId)
	{
		List<int> list = new List<int>();
		if (!this.CanEnqueueTech(techId))
		{
			return false;
		}
		// The list is built again after the checks; techQueueLength is recounted on each pass, so
		// each entry lands in the next free slot.
		this.TechsToEnqueue(techId, list);
		for (int i = 0; i < list.Count; i++)
		{
			this.techQueue[this.techQueueLength] = list[i];
		}
		return true;
	}

	public void DequeueTech()
	{
		this.RemoveTechInQueue(0);
	}

	public void RemoveTechInQueue(int index)
	{
		// Out-of-range indices are ignored; otherwise later entries shift left and the last slot
		// becomes 0.
		if (index < 0 || index >= this.techQueue.Length)
		{
			return;
		}
		for (int i = index; i < this.techQueue.Length - 1; i++)
		{
			this.techQueue[i] = this.techQueue[i + 1];
		}
		this.techQueue[this.techQueue.Length - 1] = 0;
		// An emptied queue is unpaused.
		if (this.techQueue[0] == 0)
		{
			this.techQueuePaused = false;
		}
		for (int j = index; j < this.techQueue.Length && this.techQueue[j] > 0; j++)
		{
			TechProto techProto = LDB.techs.Select(this.techQueue[j]);
			for (int k = 0; techProto != null && k < techProto.preTechArray.Length; k++)
			{
				int preId = techProto.preTechArray[k].ID;
				// Searches slots 0 to j - 1: a locked pre-tech must sit earlier in the queue, or
				// this entry is removed too and the check repeats from there.
				if (!this.TechUnlocked(preId) && Array.IndexOf<int>(this.techQueue, preId, 0, j) < 0)
				{
					this.RemoveTechInQueue(j); // a tech whose pre-tech left the queue leaves with it
					return;
				}
			}
		}
	}

	public void PauseTechQueue()
	{
		this.techQueuePaused = true;
	}

	public void ResumeTechQueue()
	{
		this.techQueuePaused = false;
	}

	public void AddTechHash(long addcnt)
	{
		int currentTech = this.currentTech;
		// Nothing happens while paused or with an empty queue.
		if (currentTech <= 0)
		{
			return;
		}
		TechState techState = this.TechState(currentTech);
		techState.hashUploaded += addcnt;
		this.techStates[currentTech] = techState;
		// The frame counter receives the amount cast to int.
		this.gameData.statistics.techHashedThisFrame += (int)addcnt;
		// With 1150 of 1200 uploaded, adding 60 reaches 1210, so the tech is unlocked with its
		// hash set to 1200 and slot 0 is removed.
		if (techState.hashUploaded >= techState.hashNeeded)
		{
			this.UnlockTech(currentTech);
			this.DequeueTech();
		}
	}

	public void Export(BinaryWriter w)
	{
		// Version 1; Import reads the fields from tutorialUnlocked onward only when the version is
		// 1 or more.
		w.Write(1);
		w.Write(this.techStates.Count);
		foreach (KeyValuePair<int, TechState> keyValuePair in this.techStates)
		{
			w.Write(keyValuePair.Key);
			w.Write(keyValuePair.Value.unlocked);
			w.Write(keyValuePair.Value.curLevel);
			w.Write(keyValuePair.Value.maxLevel);
			w.Write(keyValuePair.Value.hashUploaded);
			w.Write(keyValuePair.Value.hashNeeded);
		}
		GameHistoryData.WriteSet(w, this.recipeUnlocked);
		GameHistoryData.WriteSet(w, this.itemUnlocked);
		GameHistoryData.WriteSet(w, this.featureKeys);
		w.Write(this.techQueue.Length);
		for (int i = 0; i < this.techQueue.Length; i++)
		{
			w.Write(this.techQueue[i]);
		}
		w.Write(this.techQueuePaused);
		w.Write(this.universeMatrixPointUploaded);
		w.Write(this.solarSailLife);
		w.Write(this.solarEnergyLossRate);
		w.Write(this.useIonLayer);
		w.Write(this.inserterStackCount);
		w.Write(this.miningCostRate);
		w.Write(this.miningSpeedScale);
		w.Write(this.techSpeed);
		GameHistoryData.WriteSet(w, this.tutorialUnlocked);
		w.Write(this.universeObserveLevel);
		w.Write(this.dysonSphereSystemUnlocked);
		w.Write(this.dysonNodeLatitude);
		w.Write(this.storageLevel);
		w.Write(this.labLevel);
		w.Write(this.logisticDroneSpeedModified);
		w.Write(this.logisticDroneCarries);
		w.Write(this.logisticShipSailSpeedModified);
		w.Write(this.logisticShipWarpDrive);
		w.Write(this.logisticShipWarpSpeedModified);
		w.Write(this.logisticShipCarries);
		w.Write(this.autoManageLabItems);
	}

	public void Import(BinaryReader r)
	{
		int version = r.ReadInt32();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int key = r.ReadInt32();
			bool unlocked = r.ReadBoolean();
			int curLevel = r.ReadInt32();
			int maxLevel = r.ReadInt32();
			maxLevel = (LDB.techs.Select(key) != null) ? LDB.techs.Select(key).MaxLevel : maxLevel; // the proto's, over what an older save kept
			long hashUploaded = r.ReadInt64();
			long hashNeeded = r.ReadInt64();
			// Loaded entries replace those built by Init, and techs missing from the save keep
			// their Init state.
			this.techStates[key] = new TechState(unlocked, curLevel, maxLevel, hashUploaded, hashNeeded);
		}
		GameHistoryData.ReadSet(r, this.recipeUnlocked);
		GameHistoryData.ReadSet(r, this.itemUnlocked);
		GameHistoryData.ReadSet(r, this.featureKeys);
		// The queue length comes from the file rather than from the eight slots Init made.
		this.techQueue = new int[r.ReadInt32()];
		for (int j = 0; j < this.techQueue.Length; j++)
		{
			this.techQueue[j] = r.ReadInt32();
		}
		this.techQueuePaused = r.ReadBoolean();
		this.universeMatrixPointUploaded = r.ReadInt64();
		this.solarSailLife = r.ReadSingle();
		this.solarEnergyLossRate = r.ReadSingle();
		this.useIonLayer = r.ReadBoolean();
		this.inserterStackCount = r.ReadInt32();
		this.miningCostRate = r.ReadSingle();
		this.miningSpeedScale = r.ReadSingle();
		this.techSpeed = r.ReadSingle();
		// With version 0 these fields keep the values they had before Import.
		if (version >= 1)
		{
			GameHistoryData.ReadSet(r, this.tutorialUnlocked);
			this.universeObserveLevel = r.ReadInt32();
			this.dysonSphereSystemUnlocked = r.ReadBoolean();
			this.dysonNodeLatitude = r.ReadSingle();
			this.storageLevel = r.ReadInt32();
			this.labLevel = r.ReadInt32();
			this.logisticDroneSpeedModified = r.ReadSingle();
			this.logisticDroneCarries = r.ReadInt32();
			this.logisticShipSailSpeedModified = r.ReadSingle();
			this.logisticShipWarpDrive = r.ReadBoolean();
			this.logisticShipWarpSpeedModified = r.ReadSingle();
			this.logisticShipCarries = r.ReadInt32();
			this.autoManageLabItems = r.ReadBoolean();
		}
	}

	private static void WriteSet(BinaryWriter w, HashSet<int> set)
	{
		// Writes the count, then the values in the set's enumeration order.
		w.Write(set.Count);
		foreach (int value in set)
		{
			w.Write(value);
		}
	}

	private static void ReadSet(BinaryReader r, HashSet<int> set)
	{
		// Cleared first so the set holds exactly what was read; duplicate values in the stream
		// collapse.
		set.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			set.Add(r.ReadInt32());
		}
	}

	public GameData gameData;

	public Dictionary<int, TechState> techStates;

	public HashSet<int> recipeUnlocked;

	public HashSet<int> itemUnlocked;

	public HashSet<int> featureKeys;

	public HashSet<int> tutorialUnlocked;

	public int[] techQueue;

	public bool techQueuePaused;

	public long universeMatrixPointUploaded;

	public float solarSailLife;

	public float solarEnergyLossRate;

	public bool useIonLayer;

	public int inserterStackCount;

	public float miningCostRate;

	public float miningSpeedScale;

	public float techSpeed;

	public int universeObserveLevel;

	public bool dysonSphereSystemUnlocked;

	public float dysonNodeLatitude;

	public int storageLevel;

	public int labLevel;

	public float logisticDroneSpeedModified;

	public int logisticDroneCarries;

	public float logisticShipSailSpeedModified;

	public bool logisticShipWarpDrive;

	public float logisticShipWarpSpeedModified;

	public int logisticShipCarries;

	/// <summary>
	/// Raised with the tech id and level by NotifyTechUnlock.
	/// </summary>
	public event Action<int, int> onTechUnlocked;

	public bool autoManageLabItems;
}
