/*
 * Run builds live statements from the raw ones: each listener starts a block and listens, and the
 * conditions and actions after it join that block. A post starts the block when all its conditions
 * pass, GameTick walks its actions, and Close unhooks every listener.
 */
using System;
using System.Collections.Generic;

namespace ScenarioRTL
{
	public class Mission
	{
		public void Run()
		{
			EventListener current = null;
			for (int i = 0; i < this.statements.Count; i++)
			{
				Statement statement = Asm.CreateInstance(this.statements[i].classname);
				if (statement == null)
				{
					// An unknown classname is skipped, and a condition or action that comes before
					// any listener is dropped.
					continue;
				}
				statement.Init(this, this.statements[i]);
				if (statement is EventListener)
				{
					current = (EventListener)statement;
					current.OnPost += this.OnEventPost;
					current.Listen();
					this.events.Add(current);
				}
				else if (current != null && statement is Condition)
				{
					current.conditions.Add((Condition)statement);
				}
				else if (current != null && statement is Action)
				{
					current.actions.Add((Action)statement);
				}
			}
		}

		public void Close()
		{
			for (int i = 0; i < this.events.Count; i++)
			{
				this.events[i].Close();
				this.events[i].OnPost -= this.OnEventPost;
			}
			this.events.Clear();
		}

		private void OnEventPost(EventListener evt)
		{
			// A post while the block's actions are still running is ignored.
			if (evt.step >= 0)
			{
				return;
			}
			for (int i = 0; i < evt.conditions.Count; i++)
			{
				if (!evt.conditions[i].Check())
				{
					return;
				}
			}
			evt.step = 0;
		}

		public void GameTick()
		{
			for (int i = 0; i < this.events.Count; i++)
			{
				EventListener evt = this.events[i];
				// Several actions can finish in one tick; if the second of three returns false,
				// step goes from 0 to 1 and waits there.
				while (evt.step >= 0 && evt.step < evt.actions.Count && evt.actions[evt.step].Logic())
				{
					evt.step++;
				}
				if (evt.step >= evt.actions.Count)
				{
					evt.step = -1;
				}
			}
		}

		public Scenario scenario;

		public int id;

		public List<IO.StatementRaw> statements = new List<IO.StatementRaw>();

		public List<EventListener> events = new List<EventListener>();
	}
}
