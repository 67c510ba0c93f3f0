/*
 * Asset that stores an array of update log entries.
 */
using System;
using UnityEngine;

public class UpdateLog : ScriptableObject
{
	public UpdateLogEntry[] logs;
}
