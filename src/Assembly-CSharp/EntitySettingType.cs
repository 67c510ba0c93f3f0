/// <summary>
/// Tells which settings group an entity uses, from None at 0 to Exchanger at 7.
/// </summary>
public enum EntitySettingType
{
	None,
	Assembler,
	Inserter,
	Ejector,
	Lab,
	Station,
	Gamma,
	Exchanger,
}
