/*
 * Gives Action a settable, untyped Error and a Process that does nothing unless a subclass
 * supplies one.
 */
using System;

namespace SolmeRex.Actions {
	public partial class Action: IAction {
		public object Error { get; set; }

		public virtual void Process() { }
	}
}
