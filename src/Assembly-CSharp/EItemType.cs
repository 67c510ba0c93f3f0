/// <summary>
/// Item categories, with Unknown as zero and the default value.
/// </summary>
public enum EItemType
{
	Unknown,
	Resource,
	Material,
	Component,
	Product,
	Logistics,
	Production,
	Decoration,
	Weapon,
	Matrix,
	Monster
}
