using System.Collections.Generic;
using UnityEngine;

// The base of the components that enable some objects and disable others by a condition (flags, status...).
public abstract class ObjectEnabler : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes the lists and they are filled in the inspector.
    /// </summary>
    public List<GameObject> _enableObjects = new List<GameObject>();
    public List<GameObject> _disableObjects = new List<GameObject>();
}
