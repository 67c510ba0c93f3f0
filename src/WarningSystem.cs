using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Token: 0x020000BA RID: 186
public class WarningSystem
{
	// Token: 0x06000D03 RID: 3331 RVA: 0x000B1A93 File Offset: 0x000AFC93
	public WarningSystem(GameData _gameData)
	{
		this.gameData = _gameData;
		this.warnings = new Dictionary<EWarning, WarningData>();
		this.warningTexts = string.Empty;
	}

	// Token: 0x06000D04 RID: 3332 RVA: 0x000B1AB8 File Offset: 0x000AFCB8
	public void Free()
	{
		if (this.warnings != null)
		{
			this.warnings.Clear();
			this.warnings = null;
		}
		this.warningTexts = null;
	}

	// Token: 0x140000BB RID: 187
	// (add) Token: 0x06000D05 RID: 3333 RVA: 0x000B1ADC File Offset: 0x000AFCDC
	// (remove) Token: 0x06000D06 RID: 3334 RVA: 0x000B1B1C File Offset: 0x000AFD1C
	public event Action onTextChanged;

	// Token: 0x06000D07 RID: 3335 RVA: 0x000B1B5C File Offset: 0x000AFD5C
	public void SetWarning(EWarning id, int param)
	{
		// EWarning.Null is never stored.
		if (id == EWarning.Null)
		{
			return;
		}
		if (this.warnings.ContainsKey(id))
		{
			// Text is rebuilt only when the param changes, so GameTick setting the same warning
			// every tick raises no event. Assigning through the indexer compiles only for a
			// reference type, so the stored WarningData is updated in place.
			if (this.warnings[id].warningParam != param)
			{
				this.warnings[id].warningParam = param;
				this.warnings[id].Update();
				this.UpdateText();
				return;
			}
		}
		else
		{
			this.warnings.Add(id, new WarningData(id, param));
			this.UpdateText();
		}
	}

	// Token: 0x06000D08 RID: 3336 RVA: 0x000B1BD2 File Offset: 0x000AFDD2
	public void UnsetWarning(EWarning id)
	{
		// Text is rebuilt only if the warning was present.
		if (this.warnings.Count > 0 && this.warnings.Remove(id))
		{
			this.UpdateText();
		}
	}

	// Token: 0x06000D09 RID: 3337 RVA: 0x000B1BF8 File Offset: 0x000AFDF8
	public void GameTick(long time)
	{
		Player mainPlayer = this.gameData.mainPlayer;
		// The fuel warning holds while core energy is under 20% of its cap and the reactor is
		// empty, so a cap of 1000 warns below 200. The constant is 0.2f widened to double.
		if (mainPlayer.mecha.coreEnergy < mainPlayer.mecha.coreEnergyCap * 0.20000000298023224 && mainPlayer.mecha.reactorEnergy == 0.0)
		{
			this.SetWarning(EWarning.Fuel, 0);
			return;
		}
		this.UnsetWarning(EWarning.Fuel);
	}

	// Token: 0x1700000B RID: 11
	// (get) Token: 0x06000D0A RID: 3338 RVA: 0x000B1C55 File Offset: 0x000AFE55
	public bool hasWarning
	{
		get
		{
			return this.warnings.Count > 0;
		}
	}

	// Token: 0x1700000A RID: 10
	// (get) Token: 0x06000D0B RID: 3339 RVA: 0x000B1C68 File Offset: 0x000AFE68
	// (set) Token: 0x06000D0C RID: 3340 RVA: 0x000B1C70 File Offset: 0x000AFE70
	public string warningTexts { get; private set; }

	// Token: 0x06000D0D RID: 3341 RVA: 0x000B1C79 File Offset: 0x000AFE79
	private void UpdateText()
	{
		if (this.warnings.Count == 0)
		{
			this.warningTexts = string.Empty;
			return;
		}
		// Messages are joined with CRLF, with no trailing break, in dictionary enumeration order.
		this.warningTexts = string.Empty;
		int num = this.warnings.Count;
		int num2 = 0;
		foreach (KeyValuePair<EWarning, WarningData> keyValuePair in this.warnings)
		{
			if (num2 < num - 1)
			{
				this.warningTexts = this.warningTexts + keyValuePair.Value.warningText + "\r\n";
			}
			else
			{
				this.warningTexts += keyValuePair.Value.warningText;
			}
			num2++;
		}
		if (this.onTextChanged != null)
		{
			this.onTextChanged();
		}
	}

	// Token: 0x04000639 RID: 1593
	public GameData gameData;

	// Token: 0x0400063A RID: 1594
	public Dictionary<EWarning, WarningData> warnings;
}
