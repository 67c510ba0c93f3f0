/*
 * Holds one serializable update-log entry: a build number, a category, text in two fields and a
 * picture.
 */
using System;
using UnityEngine;

[Serializable]
public struct UpdateLogEntry
{
	public int build;

	public UpdateLogType type;

	public string log;

	public string logEn;

	public Texture2D picture;
}
