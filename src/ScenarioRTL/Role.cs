/*
 * Holds a role's missions and the ones now running, which Scenario's RunMission and CloseMission
 * keep up to date.
 */
using System;
using System.Collections.Generic;

namespace ScenarioRTL
{
	public class Role
	{
		public Scenario scenario;

		public List<Mission> missions = new List<Mission>();

		public List<Mission> RunningMissions = new List<Mission>();
	}
}
