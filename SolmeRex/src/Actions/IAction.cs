/*
 * Contract for a runnable action that records a failure value in Error.
 */
namespace SolmeRex.Actions {
	public interface IAction {
		object Error { get; set; }

		void Process();
	}
}
