/*
 * Drives the new-game galaxy picker. Every seed change builds a GameDesc and generates a galaxy
 * for the virtual starmap, whose lifecycle calls this window forwards. Opening rolls a random
 * seed, and the seed field and random button both go through SetSeed. The locked flag is cleared
 * on open; after that, Start runs once and then blocks both Start and Cancel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGalaxySelect : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.starmap._Create();
	}

	protected override void _OnDestroy()
	{
		this.starmap._Destroy();
	}

	protected override void _OnRegEvent()
	{
		if (this.startButton != null)
		{
			this.startButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnStartClick));
		}
		if (this.cancelButton != null)
		{
			this.cancelButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnCancelClick));
		}
		if (this.randomButton != null)
		{
			this.randomButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnRandomClick));
		}
		if (this.seedInput != null)
		{
			this.seedInput.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnSeedInputEndEdit));
		}
	}

	protected override void _OnUnregEvent()
	{
		if (this.startButton != null)
		{
			this.startButton.onClick.RemoveAllListeners();
		}
		if (this.cancelButton != null)
		{
			this.cancelButton.onClick.RemoveAllListeners();
		}
		if (this.randomButton != null)
		{
			this.randomButton.onClick.RemoveAllListeners();
		}
		if (this.seedInput != null)
		{
			this.seedInput.onEndEdit.RemoveAllListeners();
		}
	}

	protected override void _OnOpen()
	{
		this.locked = false;
		this.starmap._Open();
		// Next(100000000) gives 0 to 99999999, the same range the seed field accepts, so each seed
		// fits the eight-digit display.
		this.SetSeed(new System.Random().Next(100000000), this.starCount);
	}

	protected override void _OnClose()
	{
		this.starmap._Close();
	}

	protected override void _OnLateUpdate()
	{
		this.starmap._LateUpdate();
	}

	public void SetSeed(int seed, int _starCount)
	{
		// Star count is kept within 32 to 64; for example, 100 becomes 64.
		this.starCount = Mathf.Clamp(_starCount, 32, 64);
		this.gameDesc = new GameDesc();
		this.gameDesc.SetForNewGame(1, seed, this.starCount, 1, 1f);
		if (this.seedText != null)
		{
			this.seedText.text = seed.ToString("00000000");
		}
		if (this.starCountText != null)
		{
			this.starCountText.text = this.starCount.ToString();
		}
		if (this.clusterText != null)
		{
			this.clusterText.text = this.gameDesc.clusterString;
		}
		// The galaxy is regenerated on every call, so each seed change rebuilds the preview.
		this.starmap.galaxyData = UniverseGen.CreateGalaxy(this.gameDesc);
	}

	public void OnRandomClick()
	{
		this.SetSeed(new System.Random().Next(100000000), this.starCount);
	}

	public void OnSeedInputEndEdit(string text)
	{
		int seed;
		// Non-numeric, negative or too-large input is ignored and the current seed stays.
		if (int.TryParse(text, out seed) && seed >= 0 && seed < 100000000)
		{
			this.SetSeed(seed, this.starCount);
		}
		// The field is cleared in every case; an accepted seed shows in seedText.
		this.seedInput.text = "";
	}

	public void OnStartClick()
	{
		if (this.locked)
		{
			return;
		}
		// Locking before StartGame means repeated clicks cannot call it twice.
		this.locked = true;
		DSPGame.StartGame(this.gameDesc);
	}

	public void OnCancelClick()
	{
		if (this.locked)
		{
			// Once Start has been pressed, Cancel does nothing.
			return;
		}
		UIRoot.instance.OpenMainMenu();
	}

	public Button startButton;

	public Button cancelButton;

	public Button randomButton;

	public Text seedText;

	public InputField seedInput;

	public Text starCountText;

	public Text clusterText;

	public int starCount = 64;

	public GameDesc gameDesc;

	public UIVirtualStarmap starmap;

	private bool locked;
}
