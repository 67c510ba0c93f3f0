/*
 * All five fields share offset 0, so writing one overwrites the others, and reading a different
 * field reinterprets the same bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace GALRIDOR
{
	[Serializable]
	[StructLayout(LayoutKind.Explicit)]
	public struct UnionValue
	{
		[FieldOffset(0)]
		public bool boolValue;

		[FieldOffset(0)]
		public int intValue;

		[FieldOffset(0)]
		public float floatValue;

		[FieldOffset(0)]
		public double doubleValue;

		[FieldOffset(0)]
		public long longValue;
	}
}
