/*
 * A parsed statement line: classname, position in its mission and parameters.
 */
using System;

namespace ScenarioRTL.IO
{
	public class StatementRaw
	{
		public string classname;

		public int order;

		public ParamRaw parameters;
	}
}
