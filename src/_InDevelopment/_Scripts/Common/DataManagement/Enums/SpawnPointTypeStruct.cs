/*
 * Serializable pair of a spawn point type and a spirit type.
 */
using System;

[Serializable]
public struct SpawnPointTypeStruct
{
	public SpawnPointType type;

	public SpiritType spiritType;
}
