// Stand-in for the Unity engine: GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();

		internal bool activeSelfValue = true;

		internal bool isAsset;

		internal Transform transformValue;

		public int layer;

		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.objName = name;
			this.transformValue = new Transform();
			this.transformValue.go = this;
			this.components.Add(this.transformValue);
			Engine.objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			for (int i = 0; i < components.Length; i++)
			{
				this.AddComponent(components[i]);
			}
		}

		public Transform transform
		{
			get
			{
				return this.transformValue;
			}
		}

		public GameObject gameObject
		{
			get
			{
				return this;
			}
		}

		public bool activeSelf
		{
			get
			{
				return this.activeSelfValue;
			}
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = this.transformValue; t != null; t = t.parentT)
				{
					if (!t.go.activeSelfValue || t.go.isAsset || t.go.destroyed)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (this.activeSelfValue == value)
			{
				return;
			}
			this.activeSelfValue = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = this.AddComponentRaw(componentType);
			Engine.Refresh(this);
			return c;
		}

		internal Component AddComponentRaw(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return this.transformValue;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			Transform t = c as Transform;
			if (t != null)
			{
				Transform old = this.transformValue;
				t.lp = old.lp;
				t.lr = old.lr;
				t.ls = old.ls;
				t.parentT = old.parentT;
				t.children = old.children;
				for (int i = 0; i < t.children.Count; i++)
				{
					t.children[i].parentT = t;
				}
				if (old.parentT != null)
				{
					old.parentT.children[old.parentT.children.IndexOf(old)] = t;
				}
				old.destroyed = true;
				this.transformValue = t;
				this.components[0] = t;
				return t;
			}
			if ((c is UI.Graphic || c is UI.Selectable) && !(this.transformValue is RectTransform))
			{
				this.AddComponentRaw(typeof(RectTransform)); // UI widgets require a RectTransform
			}
			this.components.Add(c);
			if (c is Collider)
			{
				Physics.colliders.Add((Collider)c);
			}
			else if (c is Rigidbody)
			{
				Physics.bodies.Add((Rigidbody)c);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			for (int i = 0; i < this.components.Count; i++)
			{
				if (this.components[i] is T)
				{
					return (T)(object)this.components[i];
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < this.components.Count; i++)
			{
				if (type.IsInstanceOfType(this.components[i]))
				{
					return this.components[i];
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			this.Collect<T>(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return this.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			this.Collect<T>(list, true, includeInactive);
			return (list.Count > 0) ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			this.Collect<T>(list, true, includeInactive);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = this.transformValue; t != null; t = t.parentT)
			{
				if (t.go.activeInHierarchy)
				{
					T c = t.go.GetComponent<T>();
					if (c != null)
					{
						return c;
					}
				}
			}
			return default(T);
		}

		private void Collect<T>(List<T> list, bool children, bool includeInactive)
		{
			if (!includeInactive && !this.activeInHierarchy)
			{
				return;
			}
			for (int i = 0; i < this.components.Count; i++)
			{
				if (this.components[i] is T)
				{
					list.Add((T)(object)this.components[i]);
				}
			}
			if (children)
			{
				List<Transform> kids = this.transformValue.children;
				for (int i = 0; i < kids.Count; i++)
				{
					kids[i].go.Collect<T>(list, true, includeInactive);
				}
			}
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// Cylinder takes the last branch and gets a MeshCollider here, while Unity gives a
			// cylinder primitive a CapsuleCollider; Plane and Quad get a MeshCollider, as in
			// Unity.
			string collider = (type == PrimitiveType.Cube) ? "BoxCollider" : (type == PrimitiveType.Sphere) ? "SphereCollider" : (type == PrimitiveType.Capsule) ? "CapsuleCollider" : "MeshCollider";
			string[] names = new string[] { "MeshFilter", "MeshRenderer", collider };
			for (int i = 0; i < names.Length; i++)
			{
				Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + names[i]);
				// A component type not defined in this assembly is skipped without error, so the
				// primitive can lack its renderer or collider, which Unity always adds.
				if (t != null)
				{
					go.AddComponent(t);
				}
			}
			return go;
		}
	}
}
