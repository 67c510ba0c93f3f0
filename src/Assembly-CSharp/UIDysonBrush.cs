/*
 * Base for Dyson panel brushes. SetDysonSphere stores a different sphere and calls the
 * OnDysonSphereChange hook; setting the same sphere does nothing.
 */
using System;

public class UIDysonBrush : ManualBehaviour
{
	public UIDysonPanel dysonPanel;

	public DysonSphere dysonSphere;

	public DysonSphereLayer layer;

	public void SetDysonSphere(DysonSphere sphere)
	{
		if (this.dysonSphere != sphere)
		{
			this.dysonSphere = sphere;
			this.OnDysonSphereChange();
		}
	}

	public virtual void OnDysonSphereChange()
	{
	}
}
