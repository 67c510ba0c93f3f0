using UnityEngine;
using UnityEngine.UI;

// Token: 0x0200031E RID: 798
public class TankDesc : MonoBehaviour
{
	// Token: 0x04001D23 RID: 7459
	public int fluidStorageCount;
}
