/*
 * A statement heading a block of conditions and actions. Post raises OnPost, which Mission
 * answers, and step is -1 while the block is idle and otherwise the index of the action that is
 * running.
 */
using System;
using System.Collections.Generic;

namespace ScenarioRTL
{
	public abstract class EventListener : Statement
	{
		public abstract void Listen();

		public abstract void Close();

		public void Post()
		{
			System.Action<EventListener> action = this.OnPost;
			if (action != null)
			{
				action(this);
			}
		}

		public event System.Action<EventListener> OnPost;

		public List<Condition> conditions = new List<Condition>();

		public List<Action> actions = new List<Action>();

		public int step = -1;
	}
}
