/*
 * Wraps the player's storage grid, passing create, destroy and update straight through. Opening
 * binds the grid to the main player's package and brings the window to the front; closing unbinds
 * it.
 */
using System;
using UnityEngine;

public class UIInventory : ManualBehaviour
{
	protected override void _OnCreate()
	{
		this.playerUI._Create();
	}

	protected override void _OnDestroy()
	{
		this.playerUI._Destroy();
	}

	protected override void _OnOpen()
	{
		this.playerUI._Init(GameMain.mainPlayer.package);
		this.playerUI._Open();
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		this.playerUI._Close();
		this.playerUI._Free();
	}

	protected override void _OnUpdate()
	{
		this.playerUI._Update();
	}

	[SerializeField]
	private UIStorageGrid playerUI;
}
