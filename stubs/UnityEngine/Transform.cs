// Stand-in for the Unity engine: Transform, the place of an object in the hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;

		internal List<Transform> children = new List<Transform>();

		internal Vector3 lp = Vector3.zero;

		internal Quaternion lr = Quaternion.identity;

		internal Vector3 ls = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get
			{
				return this.parentT;
			}
			set
			{
				this.SetParent(value, true);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentT != null)
				{
					t = t.parentT;
				}
				return t;
			}
		}

		public int childCount
		{
			get
			{
				return this.children.Count;
			}
		}

		public Transform GetChild(int index)
		{
			return this.children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return this.children.ToArray().GetEnumerator();
		}

		public void SetParent(Transform p)
		{
			this.SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = this.position;
			Quaternion rot = this.rotation;
			Vector3 scale = this.lossyScale;
			this.SetParentRaw(p);
			if (worldPositionStays)
			{
				this.position = pos;
				this.rotation = rot;
				this.ls = (p == null) ? scale : Transform.Div(scale, p.lossyScale);
			}
			Engine.Refresh(this.go);
		}

		internal void SetParentRaw(Transform p)
		{
			if (this.parentT != null)
			{
				this.parentT.children.Remove(this);
			}
			this.parentT = p;
			if (p != null)
			{
				p.children.Add(this);
			}
		}

		public Transform Find(string n)
		{
			Transform t = this;
			string[] parts = n.Split('/');
			for (int i = 0; i < parts.Length && t != null; i++)
			{
				Transform found = null;
				for (int j = 0; j < t.children.Count; j++)
				{
					if (t.children[j].go.name == parts[i])
					{
						found = t.children[j];
						break;
					}
				}
				t = found;
			}
			return t;
		}

		public int GetSiblingIndex()
		{
			// A transform with no parent always reports 0 here; Unity gives a root object its
			// position among the scene's root objects.
			return (this.parentT == null) ? 0 : this.parentT.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (this.parentT == null)
			{
				return;
			}
			List<Transform> list = this.parentT.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling()
		{
			this.SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			this.SetSiblingIndex(int.MaxValue);
		}

		public Vector3 localPosition
		{
			get
			{
				return this.lp;
			}
			set
			{
				this.lp = value;
			}
		}

		public Quaternion localRotation
		{
			get
			{
				return this.lr;
			}
			set
			{
				this.lr = value;
			}
		}

		public Vector3 localScale
		{
			get
			{
				return this.ls;
			}
			set
			{
				this.ls = value;
			}
		}

		public Vector3 localEulerAngles
		{
			get
			{
				return this.lr.eulerAngles;
			}
			set
			{
				this.lr = Quaternion.Euler(value);
			}
		}

		public Vector3 position
		{
			get
			{
				return (this.parentT == null) ? this.lp : this.parentT.TransformPoint(this.lp);
			}
			set
			{
				this.lp = (this.parentT == null) ? value : this.parentT.InverseTransformPoint(value);
			}
		}

		public Quaternion rotation
		{
			get
			{
				return (this.parentT == null) ? this.lr : (this.parentT.rotation * this.lr);
			}
			set
			{
				this.lr = (this.parentT == null) ? value : (Quaternion.Inverse(this.parentT.rotation) * value);
			}
		}

		public Vector3 eulerAngles
		{
			get
			{
				return this.rotation.eulerAngles;
			}
			set
			{
				this.rotation = Quaternion.Euler(value);
			}
		}

		public Vector3 lossyScale
		{
			get
			{
				return (this.parentT == null) ? this.ls : Transform.Mul(this.parentT.lossyScale, this.ls);
			}
		}

		public Vector3 forward
		{
			get
			{
				return this.rotation * Vector3.forward;
			}
			set
			{
				this.rotation = Quaternion.LookRotation(value);
			}
		}

		public Vector3 up
		{
			get
			{
				return this.rotation * Vector3.up;
			}
			set
			{
				this.rotation = Quaternion.FromToRotation(Vector3.up, value);
			}
		}

		public Vector3 right
		{
			get
			{
				return this.rotation * Vector3.right;
			}
			set
			{
				this.rotation = Quaternion.FromToRotation(Vector3.right, value);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(this.lp, this.lr, this.ls);
				return (this.parentT == null) ? m : (this.parentT.localToWorldMatrix * m);
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Transform.Div(Vector3.one, this.ls)) * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(this.lr), Vector3.one) * Matrix4x4.TRS(-this.lp, Quaternion.identity, Vector3.one);
				return (this.parentT == null) ? m : (m * this.parentT.worldToLocalMatrix);
			}
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentT)
			{
				if (t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = this.lp + this.lr * Transform.Mul(this.ls, p);
			return (this.parentT == null) ? r : this.parentT.TransformPoint(r);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = (this.parentT == null) ? p : this.parentT.InverseTransformPoint(p);
			return Transform.Div(Quaternion.Inverse(this.lr) * (q - this.lp), this.ls);
		}

		public Vector3 TransformDirection(Vector3 d)
		{
			return this.rotation * d;
		}

		public Vector3 InverseTransformDirection(Vector3 d)
		{
			return Quaternion.Inverse(this.rotation) * d;
		}

		public Vector3 TransformVector(Vector3 v)
		{
			return this.TransformPoint(v) - this.TransformPoint(Vector3.zero);
		}

		public void Translate(Vector3 translation)
		{
			this.Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			this.position += (relativeTo == Space.Self) ? this.TransformDirection(translation) : translation;
		}

		public void Translate(float x, float y, float z)
		{
			this.Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Rotate(Vector3 eulers)
		{
			this.Rotate(eulers, Space.Self);
		}

		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
			{
				this.lr = this.lr * q;
			}
			else
			{
				this.rotation = q * this.rotation;
			}
		}

		public void Rotate(float x, float y, float z)
		{
			this.Rotate(new Vector3(x, y, z), Space.Self);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			this.Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self)
			{
				this.lr = this.lr * q;
			}
			else
			{
				this.rotation = q * this.rotation;
			}
		}

		public void LookAt(Transform target)
		{
			this.LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			this.LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - this.position;
			if (d.x != 0f || d.y != 0f || d.z != 0f)
			{
				this.rotation = Quaternion.LookRotation(d, worldUp);
			}
		}

		private static Vector3 Mul(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		private static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3((b.x == 0f) ? 0f : (a.x / b.x), (b.y == 0f) ? 0f : (a.y / b.y), (b.z == 0f) ? 0f : (a.z / b.z));
		}
	}
}
