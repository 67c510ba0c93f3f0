/*
 * While a local planet exists, copies the silo entry at siloId from its factory into siloData each
 * frame, so the inspector shows it.
 */
using UnityEngine;

public class TestSilo : MonoBehaviour
{
	private void Update()
	{
		if (GameMain.localPlanet != null)
		{
			FactorySystem factorySystem = GameMain.localPlanet.factory.factorySystem;
			SiloComponent siloComponent = factorySystem.siloPool[this.siloId];
			this.siloData = siloComponent;
		}
	}

	public int siloId;

	public SiloComponent siloData;

	public int setLayerId;

	public int setNodeId;

	public bool setNode;

	public bool continousSetNode;
}
