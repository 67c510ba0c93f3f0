/*
 * Pairs a value type tag with a union value, so readers know which field of the union applies.
 */
using System;

namespace GALRIDOR
{
	[Serializable]
	public struct UnionValueWithType
	{
		public BaseValueTypes type;

		public UnionValue union;
	}
}
