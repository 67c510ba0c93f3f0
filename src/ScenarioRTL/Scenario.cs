/*
 * Loads missions from a text resource and runs them. Create parses the text into roles and
 * missions of raw statements, and RunMission and CloseMission start and stop missions by role
 * index and id. GameTick ticks each running mission, and Close stops them all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ScenarioRTL
{
	public class Scenario
	{
		public static Scenario Create(string path)
		{
			Scenario scenario = new Scenario();
			// Set before loading, so it names the new scenario even when no resource is found.
			Scenario.DebugTarget = scenario;
			TextAsset asset = Resources.Load<TextAsset>(path + "missions");
			if (asset == null)
			{
				return scenario;
			}
			Mission mission = null;
			string[] lines = asset.text.Split(new char[] { '\n' });
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}
				// Parts are split on |: the first is either "mission <role> <id>" or a statement
				// name, and the rest are key=value. For example "wait | time=5 | flag" gives WAIT
				// with time=5 and flag=0.
				string[] parts = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				string[] head = parts[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (head.Length == 3 && head[0] == "mission")
				{
					mission = new Mission();
					mission.scenario = scenario;
					mission.id = int.Parse(head[2], CultureInfo.InvariantCulture);
					scenario.Role(int.Parse(head[1], CultureInfo.InvariantCulture)).missions.Add(mission);
				}
				else if (mission != null)
				{
					// Statement lines that come before the first mission header are dropped.
					IO.StatementRaw raw = new IO.StatementRaw();
					raw.classname = parts[0].Trim().ToUpperInvariant();
					raw.order = mission.statements.Count;
					raw.parameters = new IO.ParamRaw(parts.Length - 1);
					for (int j = 1; j < parts.Length; j++)
					{
						string[] kv = parts[j].Split(new char[] { '=' }, 2);
						raw.parameters.Set(j - 1, kv[0].Trim(), (kv.Length > 1) ? kv[1].Trim() : "0");
					}
					mission.statements.Add(raw);
				}
			}
			return scenario;
		}

		public Role Role(int index)
		{
			// Grows the list on demand: Role(2) on an empty list adds roles 0, 1 and 2.
			while (this.roles.Count <= index)
			{
				Role role = new Role();
				role.scenario = this;
				this.roles.Add(role);
			}
			return this.roles[index];
		}

		public void RunMission(int role, int mission)
		{
			Role r = this.Role(role);
			for (int i = 0; i < r.missions.Count; i++)
			{
				// A mission that is already running is skipped; every mission with this id that is
				// not running starts.
				if (r.missions[i].id == mission && !r.RunningMissions.Contains(r.missions[i]))
				{
					r.missions[i].Run();
					r.RunningMissions.Add(r.missions[i]);
				}
			}
		}

		public void CloseMission(int role, int mission)
		{
			Role r = this.Role(role);
			for (int i = r.RunningMissions.Count - 1; i >= 0; i--)
			{
				if (r.RunningMissions[i].id == mission)
				{
					r.RunningMissions[i].Close();
					r.RunningMissions.RemoveAt(i);
				}
			}
		}

		public void Close()
		{
			for (int i = 0; i < this.roles.Count; i++)
			{
				for (int j = 0; j < this.roles[i].RunningMissions.Count; j++)
				{
					this.roles[i].RunningMissions[j].Close();
				}
				this.roles[i].RunningMissions.Clear();
			}
		}

		public void GameTick()
		{
			for (int i = 0; i < this.roles.Count; i++)
			{
				// Ticks a copy, so a mission closed or started during a tick leaves this loop
				// intact.
				List<Mission> running = new List<Mission>(this.roles[i].RunningMissions);
				for (int j = 0; j < running.Count; j++)
				{
					running[j].GameTick();
				}
			}
		}

		public static Scenario DebugTarget;

		public GameData gameData;

		public List<Role> roles = new List<Role>();
	}
}
