using System;

/// <summary>
/// Adds no members; all its data comes from Proto.
/// </summary>
public class TutorialProto : Proto
{
}
