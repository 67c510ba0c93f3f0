/*
 * Plain value data for one stored item: its id, counts, maximum and two logistic settings.
 */
using System;

public struct StationStore
{
	public int itemId;

	public int count;

	public int totalOrdered;

	public int max;

	public ELogisticStorage localLogic;

	public ELogisticStorage remoteLogic;
}
