// Stand-in for the Unity engine: Behaviour, a component that can be enabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get
			{
				return this.enabledValue;
			}
			set
			{
				if (this.enabledValue == value)
				{
					return;
				}
				this.enabledValue = value;
				if (this.go != null)
				{
					Engine.Refresh(this.go);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get
			{
				return this.enabledValue && this.go != null && this.go.activeInHierarchy;
			}
		}
	}
}
