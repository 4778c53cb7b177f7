/*
 * Serializable pairing of a spirit type and flag state with a list of status flags.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SpiritStatusCondition
{
	public SpiritType type;
	public FlagState state;
	public List<StatusFlag> flags;
}
