/*
 * A scene singleton: Awake records this instance, and the static properties hand out its four
 * serialized config assets, or null while no instance is alive. OnDestroy clears the static only
 * if it still points here, so a newer instance stays registered.
 */
using System;
using UnityEngine;

public class Configs : MonoBehaviour
{
	private void Awake()
	{
		Configs.instance = this;
	}

	private void OnDestroy()
	{
		if (Configs.instance == this)
		{
			Configs.instance = null;
		}
	}

	public static BuiltinConfig builtin
	{
		get
		{
			return (Configs.instance != null) ? Configs.instance.m_builtin : null;
		}
	}

	public static ModeConfig freeMode
	{
		get
		{
			return (Configs.instance != null) ? Configs.instance.m_freeMode : null;
		}
	}

	public static GPGPUConfig GPGPU
	{
		get
		{
			return (Configs.instance != null) ? Configs.instance.m_GPGPU : null;
		}
	}

	public static KeyConfig key
	{
		get
		{
			return (Configs.instance != null) ? Configs.instance.m_key : null;
		}
	}

	private static Configs instance;

	[SerializeField]
	private BuiltinConfig m_builtin;

	[SerializeField]
	private ModeConfig m_freeMode;

	[SerializeField]
	private GPGPUConfig m_GPGPU;

	[SerializeField]
	private KeyConfig m_key;
}
