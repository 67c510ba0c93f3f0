/*
 * A statement; Mission starts a listener's actions only when every Check returns true.
 */
using System;

namespace ScenarioRTL
{
	public abstract class Condition : Statement
	{
		public abstract bool Check();
	}
}
