/*
 * Init copies the mission, its scenario, the classname and the parameters (an empty ParamRaw when
 * none are given), then calls OnCreate so subclasses set up after the fields are filled; gameData
 * is null without a scenario.
 */
using System;

namespace ScenarioRTL
{
	public abstract class Statement
	{
		public void Init(Mission _mission, IO.StatementRaw raw)
		{
			if (_mission != null)
			{
				this.mission = _mission;
				this.scenario = _mission.scenario;
			}
			this.classname = raw.classname;
			this.parameters = (raw.parameters != null) ? raw.parameters : new IO.ParamRaw(0);
			this.OnCreate();
		}

		protected virtual void OnCreate()
		{
		}

		public GameData gameData
		{
			get
			{
				return (this.scenario != null) ? this.scenario.gameData : null;
			}
		}

		public string classname;

		public IO.ParamRaw parameters;

		public Mission mission;

		public Scenario scenario;
	}
}
