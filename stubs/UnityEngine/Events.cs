// Stand-in for the Unity engine: UnityEvent and UnityAction, lists of listeners invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners()
		{
			this.listeners.Clear();
		}

		public int GetPersistentEventCount()
		{
			return 0;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { this.listeners.Add(call); }

		public void RemoveListener(UnityAction call) { this.listeners.Remove(call); }

		public void Invoke()
		{
			foreach (Delegate d in this.listeners.ToArray())
			{
				((UnityAction)d)();
			}
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { this.listeners.Add(call); }

		public void RemoveListener(UnityAction<T0> call) { this.listeners.Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in this.listeners.ToArray())
			{
				((UnityAction<T0>)d)(arg0);
			}
		}
	}

	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { this.listeners.Add(call); }

		public void RemoveListener(UnityAction<T0, T1> call) { this.listeners.Remove(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate d in this.listeners.ToArray())
			{
				((UnityAction<T0, T1>)d)(arg0, arg1);
			}
		}
	}
}
