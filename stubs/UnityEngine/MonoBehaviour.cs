// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts.
namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;

		internal bool live;

		internal bool started;

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
