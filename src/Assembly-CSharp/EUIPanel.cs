/*
 * Provides panel bit flags, each a distinct power of two from 2 to 0x40, so values combine with
 * bitwise OR.
 */
using System;

[Flags]
public enum EUIPanel
{
	Replicator = 2,
	Statistics = 4,
	Mecha = 8,
	TechTree = 0x10,
	DysonEditor = 0x20,
	Starmap = 0x40,
}
