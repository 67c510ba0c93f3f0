/*
 * A statement that Mission ticks through; a true result from Logic moves on to the next action.
 */
using System;

namespace ScenarioRTL
{
	public abstract class Action : Statement
	{
		public abstract bool Logic();
	}
}
