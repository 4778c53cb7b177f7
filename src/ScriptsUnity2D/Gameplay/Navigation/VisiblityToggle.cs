using System.Collections.Generic;
using UnityEngine;

// What a map destination shows at a visibility level.
[System.Serializable]
public class VisiblityToggle
{
    public NavVisibility visiblityRequirement;
    public GameObject objectToActivate;
    /// <summary>
    /// Starts empty, not null, so it can be iterated without a check.
    /// </summary>
    public List<GameObject> sharedStateObjectsToActivate = new List<GameObject>();
}
