// Stand-in for the Unity engine: Component.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject
		{
			get
			{
				return this.go;
			}
		}

		public Transform transform
		{
			get
			{
				return this.go == null ? null : this.go.transformValue;
			}
		}

		public override string name
		{
			get
			{
				return this.go == null ? this.objName : this.go.name;
			}
			set
			{
				if (this.go != null)
				{
					this.go.name = value;
				}
			}
		}

		public string tag
		{
			get
			{
				return this.go.tag;
			}
			set
			{
				this.go.tag = value;
			}
		}

		public bool CompareTag(string tag)
		{
			return this.go.tag == tag;
		}

		public T GetComponent<T>()
		{
			return this.go.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return this.go.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return this.go.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return this.go.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return this.go.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.go.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return this.go.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return this.go.GetComponentInParent<T>();
		}
	}
}
