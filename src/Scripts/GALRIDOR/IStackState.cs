/*
 * Extends the state contract with push and pop callbacks, each receiving the neighbouring state.
 */
namespace GALRIDOR
{
	public interface IStackState : IState
	{
		void OnPush(IState prevState);

		void OnPop(IState nextState);
	}
}
