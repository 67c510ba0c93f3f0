/*
 * Lists None plus five value kinds, matching the fields of UnionValue.
 */
using System;

namespace GALRIDOR
{
	public enum BaseValueTypes
	{
		None,
		Bool,
		Int,
		Float,
		Double,
		Long
	}
}
