/*
 * Copies an inspector-chosen sorting layer name and order onto this object's Renderer whenever the
 * component is validated, writing each only when it differs.
 */
using UnityEngine;

public class SetSortingLayer : MonoBehaviour {

    public string _sortingLayer;
    public int _sortingOrder;

    /// <summary>
    /// Setting these properties only stores the value; it reaches the Renderer on the next
    /// OnValidate.
    /// </summary>
    public string sortingLayer {
        get { return _sortingLayer; }
        set { _sortingLayer = value; }
    }

    public int sortingOrder {
        get { return _sortingOrder; }
        set { _sortingOrder = value; }
    }

    void OnValidate()
    {
        Renderer rend = GetComponent<Renderer>();
        if (rend != null)
        {
            if (rend.sortingLayerName != _sortingLayer)
            {
                rend.sortingLayerName = _sortingLayer;
            }
            if (rend.sortingOrder != _sortingOrder)
            {
                rend.sortingOrder = _sortingOrder;
            }
        }
    }
}
