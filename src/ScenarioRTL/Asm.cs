/*
 * Creates statements by name. The first call scans this assembly for non-abstract Statement types
 * with StatementAttribute and maps each attribute name to its type, and a null or unknown name
 * gives null. The typed helpers also give null when the instance is of another kind.
 */
using System;
using System.Collections.Generic;

namespace ScenarioRTL
{
	public static class Asm
	{
		public static Statement CreateInstance(string name)
		{
			if (Asm.types == null)
			{
				Asm.types = new Dictionary<string, Type>();
				Type[] all = typeof(Asm).Assembly.GetTypes();
				for (int i = 0; i < all.Length; i++)
				{
					object[] attrs = all[i].GetCustomAttributes(typeof(StatementAttribute), false);
					if (attrs.Length > 0 && typeof(Statement).IsAssignableFrom(all[i]) && !all[i].IsAbstract)
					{
						// A repeated name keeps the last type found, and lookup is case-sensitive
						// while Scenario upper-cases classnames.
						Asm.types[((StatementAttribute)attrs[0]).name] = all[i];
					}
				}
			}
			Type type;
			if (name == null || !Asm.types.TryGetValue(name, out type))
			{
				return null;
			}
			return (Statement)Activator.CreateInstance(type);
		}

		public static EventListener CreateEventListenerInstance(string name)
		{
			return Asm.CreateInstance(name) as EventListener;
		}

		public static Condition CreateConditionInstance(string name)
		{
			return Asm.CreateInstance(name) as Condition;
		}

		public static Action CreateActionInstance(string name)
		{
			return Asm.CreateInstance(name) as Action;
		}

		private static Dictionary<string, Type> types;
	}
}
