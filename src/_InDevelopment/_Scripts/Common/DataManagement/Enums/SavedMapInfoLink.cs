/*
 * Serializable saved link from a map info entry to its source, identified by info type and a long
 * serialization id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SavedMapInfoLink
{
	public MapInfoType infoType;

	/// <summary>
	/// Kept as a long so that the link records the 64-bit serialization id.
	/// </summary>
	public long serializationId;

	public string itemDataId;

	public GameFlag gameFlag;

	public string resourceDataTitle;

	public bool isUnknown;

	/// <summary>
	/// A reference-type list, which stays null in a default struct until it is assigned.
	/// </summary>
	public List<string> itemNames;

	public SpiritType spiritType;

	public StatusFlag statusFlag;
}
