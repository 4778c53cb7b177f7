/*
 * Serializable save record holding four raw byte arrays, one for each named smelter part.
 */
using System;

[Serializable]
public struct SmelterSaveData
{
	public byte[] bellows;

	public byte[] transformer;

	public byte[] leftBellow;

	public byte[] rightBellow;
}
