/*
 * Base prototype record; Preload sets name to the translated form of Name.
 */
using System;

public class Proto
{
	public string Name;

	public int ID;

	public string SID;

	public string name;

	public virtual void Preload()
	{
		this.name = this.Name.Translate();
	}
}
