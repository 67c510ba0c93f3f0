/*
 * Names a Statement class so Asm can find it by classname, with an instant flag that is false
 * unless given.
 */
using System;

namespace ScenarioRTL
{
	[AttributeUsage(AttributeTargets.Class)]
	public class StatementAttribute : Attribute
	{
		public StatementAttribute(string _name)
		{
			this.name = _name;
		}

		public StatementAttribute(string _name, bool _instant)
		{
			this.name = _name;
			this.instant = _instant;
		}

		public string name;

		public bool instant;
	}
}
