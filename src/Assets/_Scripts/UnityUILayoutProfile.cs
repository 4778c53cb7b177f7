using System.Collections.Generic;
using UnityEngine;

// A screen layout: the regions (normalized screen rectangles) a UI can be placed in, e.g. full screen, or the halves in coop.
[CreateAssetMenu(fileName = "LayoutProfile", menuName = "Cylevo/UI/LayoutProfile")]
public class UnityUILayoutProfile : ScriptableObject
{
    public List<Rect> _regions = new List<Rect> { new Rect(0f, 0f, 1f, 1f) };

    public Rect GetRegion(int index)
    {
        return _regions.Count == 0 ? new Rect(0f, 0f, 1f, 1f) : _regions[Mathf.Clamp(index, 0, _regions.Count - 1)];
    }
}
