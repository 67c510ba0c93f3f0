/*
 * Defines the state lifecycle: an enter callback given the previous state, an exit callback given
 * the next one, and a per-frame update.
 */
namespace GALRIDOR
{
	public interface IState
	{
		void OnEnter(IState prevState);

		void OnExit(IState nextState);

		void OnUpdate(float deltaTime);
	}
}
