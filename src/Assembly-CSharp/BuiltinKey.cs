/*
 * A serializable record pairing an id and a name with a CombineKey.
 */
using System;

[Serializable]
public class BuiltinKey
{
	public int id;

	public string name;

	public CombineKey key;
}
