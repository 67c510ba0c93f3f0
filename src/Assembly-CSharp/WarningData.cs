/*
 * Pairs a warning id with a parameter; Update sets warningText to a translated text for
 * EWarning.Fuel and to empty for every other id.
 */
using System;

public class WarningData
{
	public WarningData(EWarning _warningId, int _warningParam)
	{
		this.warningId = _warningId;
		this.warningParam = _warningParam;
		this.Update();
	}

	public void Update()
	{
		this.warningText = ((this.warningId == EWarning.Fuel) ? "机甲燃料不足".Translate() : string.Empty);
	}

	public EWarning warningId;

	public int warningParam;

	public string warningText;
}
