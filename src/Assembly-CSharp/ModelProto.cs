using System;

public class ModelProto : Proto
{
	public string PrefabPath;

	public PrefabDesc prefabDesc;

	public override void Preload()
	{
		base.Preload();
		if (this.prefabDesc == null)
		{
			this.prefabDesc = new PrefabDesc();
		}
		this.prefabDesc.modelIndex = this.ID;
	}
}
