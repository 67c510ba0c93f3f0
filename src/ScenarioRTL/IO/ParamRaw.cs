/*
 * Fixed-size parallel key and value arrays; the indexer returns the value of the first matching
 * key, or null when none matches.
 */
using System;

namespace ScenarioRTL.IO
{
	public class ParamRaw
	{
		public ParamRaw(int count)
		{
			this.keys = new string[count];
			this.values = new string[count];
		}

		public void Set(int index, string key, string value)
		{
			this.keys[index] = key;
			this.values[index] = value;
		}

		public string this[string key]
		{
			get
			{
				for (int i = 0; i < this.keys.Length; i++)
				{
					if (this.keys[i] == key)
					{
						return this.values[i];
					}
				}
				return null;
			}
		}

		public string[] keys;

		public string[] values;
	}
}
