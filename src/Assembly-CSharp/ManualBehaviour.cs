using System;
using UnityEngine;

public abstract class ManualBehaviour : MonoBehaviour
{
	public void _Create()
	{
		this._OnCreate();
	}

	public void _Destroy()
	{
		this._OnDestroy();
	}

	public bool _Init(object _data)
	{
		this.data = _data;
		if (this._OnInit())
		{
			this._OnRegEvent();
			this.inited = true;
			return true;
		}
		return false;
	}

	public void _Free()
	{
		if (!this.inited)
		{
			return;
		}
		this._Close();
		this._OnUnregEvent();
		this.inited = false;
		this._OnFree();
		this.data = null;
	}

	public void _Open()
	{
		if (this.active)
		{
			return;
		}
		this.active = true;
		base.gameObject.SetActive(true);
		this._OnOpen();
	}

	public void _Close()
	{
		if (!this.active)
		{
			return;
		}
		this.active = false; // first, so that a window's own close (which clears its id) does not close it again
		this._OnClose();
		base.gameObject.SetActive(false);
	}

	public void _Update()
	{
		if (this.active)
		{
			this._OnUpdate();
		}
	}

	public void _LateUpdate()
	{
		if (this.active)
		{
			this._OnLateUpdate();
		}
	}

	protected virtual void _OnCreate()
	{
	}

	protected virtual void _OnDestroy()
	{
	}

	protected virtual bool _OnInit()
	{
		return true;
	}

	protected virtual void _OnFree()
	{
	}

	protected virtual void _OnRegEvent()
	{
	}

	protected virtual void _OnUnregEvent()
	{
	}

	protected virtual void _OnOpen()
	{
	}

	protected virtual void _OnClose()
	{
	}

	protected virtual void _OnUpdate()
	{
	}

	protected virtual void _OnLateUpdate()
	{
	}

	public object data;

	public bool active;

	protected bool inited;
}
