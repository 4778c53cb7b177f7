/*
 * Holds an inspector-set list of platforming zones and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FX_MindPalaceEventController : MonoBehaviour
{
    public List<FX_MindPalacePlatformingZone> _zones;
   
}
