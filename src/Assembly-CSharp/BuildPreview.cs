using System;

public class BuildPreview
{
	public EBuildCondition condition;
}
