/*
 * Asset holding an editable list of rich presence entries, each pairing a RichPresenceId with its
 * localized text.
 */
using System;
using System.Collections.Generic;

[UnityEngine.CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Presence/RichPresenceInfoDB")]
public class RichPresenceInfoDatabase : UnityEngine.ScriptableObject
{
	public List<RichPresenceInfo> RichPresences = new List<RichPresenceInfo>();
}

[System.Serializable]
public class RichPresenceInfo
{
	public RichPresenceId Id;
	public LocalizedString Text;
}
