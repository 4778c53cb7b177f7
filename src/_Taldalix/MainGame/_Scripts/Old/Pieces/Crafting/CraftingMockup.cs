/*
 * Holds only an empty serializable Transformation class; nothing here has behaviour.
 */
using System;
using UnityEngine;

public class CraftingMockup : MonoBehaviour
{
    [Serializable]
    public class Transformation
    {
    }
}
