/*
 * A proto record that adds a prefab path string to the base Proto fields.
 */
using System;

public class PlayerProto : Proto
{
	public string PrefabPath;
}
