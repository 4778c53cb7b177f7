/*
 * Serializable pairing of one SpiritType with one StatusFlag.
 */
using System;
using SimpleJSON;

[Serializable]
public class SpiritSatusFlag
{
	public SpiritType spirit;
	public StatusFlag flag;
}
