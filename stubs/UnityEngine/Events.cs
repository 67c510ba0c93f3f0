// Stand-in for the Unity engine: UnityEvent and UnityAction, lists of listeners invoked in order, after the persistent calls that a scene or prefab stores
// with the event (copied with the object that holds it, unlike the listeners added at run time).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		internal readonly List<KeyValuePair<UnityEngine.Object, string>> persistentCalls = new List<KeyValuePair<UnityEngine.Object, string>>();

		public void RemoveAllListeners()
		{
			this.listeners.Clear();
		}

		public int GetPersistentEventCount()
		{
			return this.persistentCalls.Count;
		}

		internal void InvokePersistent(params object[] args)
		{
			foreach (KeyValuePair<UnityEngine.Object, string> call in this.persistentCalls.ToArray())
			{
				string[] c = call.Value.Split(' '); // the method, and the int given to it if any
				MethodInfo method = call.Key.GetType().GetMethod(c[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				// Only a fixed int argument is read from a stored call here; Unity's persistent
				// calls can also hold a float, string, bool or object argument.
				method.Invoke(call.Key, (method.GetParameters().Length == 0) ? null : (c.Length > 1) ? new object[] { int.Parse(c[1]) } : args);
			}
		}

		internal UnityEventBase CopyFor(Dictionary<UnityEngine.Object, UnityEngine.Object> map)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(this.GetType());
			foreach (KeyValuePair<UnityEngine.Object, string> call in this.persistentCalls)
			{
				UnityEngine.Object target;
				copy.persistentCalls.Add(new KeyValuePair<UnityEngine.Object, string>(map.TryGetValue(call.Key, out target) ? target : call.Key, call.Value));
			}
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { this.listeners.Add(call); }

		public void RemoveListener(UnityAction call) { this.listeners.Remove(call); }

		public void Invoke()
		{
			this.InvokePersistent();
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
			this.InvokePersistent(arg0);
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
			this.InvokePersistent(arg0, arg1);
			foreach (Delegate d in this.listeners.ToArray())
			{
				((UnityAction<T0, T1>)d)(arg0, arg1);
			}
		}
	}
}
