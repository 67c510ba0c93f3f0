using System;
using System.Collections.Generic;

// The mecha's replicator window: the multiplier chosen for each recipe is kept with the save.
public class UIReplicatorWindow : ManualBehaviour
{
	public Dictionary<int, int> multipliers = new Dictionary<int, int>();
}
