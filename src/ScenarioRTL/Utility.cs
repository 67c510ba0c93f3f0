/*
 * Converts parameter strings with invariant culture, giving defaults instead of errors: bad or
 * null numbers give 0, and ToBool accepts only "true" in any case or "1".
 */
using System;
using System.Globalization;

namespace ScenarioRTL
{
	public static class Utility
	{
		public static int ToInt(string s)
		{
			int result;
			int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
			return result;
		}

		public static bool ToBool(string s)
		{
			return s != null && (s.Trim().ToLowerInvariant() == "true" || s.Trim() == "1");
		}

		public static float ToSingle(string s)
		{
			float result;
			float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			return result;
		}

		public static ECompare ToCompare(string s)
		{
			switch ((s != null) ? s.Trim() : string.Empty)
			{
			case ">":
				return ECompare.Greater;
			case ">=":
				return ECompare.GreaterEqual;
			case "!=":
				return ECompare.NotEqual;
			case "<=":
				return ECompare.LessEqual;
			case "<":
				return ECompare.Less;
			}
			ECompare result;
			// IsDefined rejects numeric text outside the enum, such as "99", which TryParse alone
			// accepts; anything unparsed, null included, gives Equal.
			if (!Enum.TryParse<ECompare>(s, true, out result) || !Enum.IsDefined(typeof(ECompare), result))
			{
				result = ECompare.Equal;
			}
			return result;
		}

		public static bool Compare(double a, double b, ECompare c)
		{
			switch (c)
			{
			case ECompare.Greater:
				return a > b;
			case ECompare.GreaterEqual:
				return a >= b;
			case ECompare.NotEqual:
				return a != b;
			case ECompare.LessEqual:
				return a <= b;
			case ECompare.Less:
				return a < b;
			}
			// Equal and any other value fall back to exact equality.
			return a == b;
		}
	}
}
