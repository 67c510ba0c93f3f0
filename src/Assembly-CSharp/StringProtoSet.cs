/*
 * Adds lookup by name to the loaded string set. OnAfterLoad indexes every entry by its Name. The
 * indexer returns null for a null key, an unknown key, or any key before indexing.
 */
using System;
using System.Collections.Generic;

public class StringProtoSet : ProtoSet<StringProto>
{
	private Dictionary<string, StringProto> nameIndices;

	public StringProto this[string key]
	{
		get
		{
			StringProto result;
			if (key != null && this.nameIndices != null && this.nameIndices.TryGetValue(key, out result))
			{
				return result;
			}
			return null;
		}
	}

	public override void OnAfterLoad()
	{
		base.OnAfterLoad();
		this.nameIndices = new Dictionary<string, StringProto>();
		for (int i = 0; i < this.dataArray.Length; i++)
		{
			// When two entries share a name, the later one in dataArray overwrites the earlier.
			this.nameIndices[this.dataArray[i].Name] = this.dataArray[i];
		}
	}
}
