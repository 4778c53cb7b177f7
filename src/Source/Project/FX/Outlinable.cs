/*
 * Gathers the renderers that make up one outlined object. UpdateOutlinable then picks the
 * frontmost of them, whose sorting layer, order, z and pivot stand for the whole group. Awake
 * merges renderers from the parent objects, an optional ObjectTarget, and the explicit array into
 * outlineTheseRenderers. UpdateOutlinable must run before sortingLayerName, and in automatic mode
 * before mainRenderer, gives a value. With _manualSorting, the serialized sorting values are kept
 * and the first renderer becomes the main one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Outlinable : MonoBehaviour
{
    public ColorData OutlineColor;
    [Range(0.1f, 1)]
    public float outlineScale = 1;
    public bool _ignoreDisabledRenderer = false;
    public bool _manualSorting;
    public bool _isInteractable = true;

    [SerializeField]
    private SortingLayerEnum _sortingLayer;
    [SerializeField]
    private int _orderInLayer;
    [SerializeField]
    private float _zPosition;
    [SerializeField]
    private Transform _pivotPoint;
    [SerializeField]
    private Transform _sortingGroupTransform;

    private string _sortingLayerName;
    private Renderer _mainRenderer;

    public Renderer mainRenderer
    {
        get { return _mainRenderer; }
    }

    public string sortingLayerName
    {
        get { return _sortingLayerName; }
    }

    public int orderInLayer
    {
        get { return _orderInLayer; }
    }

    public float zPosition
    {
        get { return _zPosition; }
    }

    public Transform pivotPoint
    {
        get
        {
            // Falls back to the main renderer's transform. In automatic mode UpdateOutlinable
            // overwrites _pivotPoint, so the serialized value lasts only until that first update.
            if (_pivotPoint != null)
            {
                return _pivotPoint;
            }
            else
            {
                return _mainRenderer.transform;
            }
        }
    }

    public Transform sortingGroupTransform
    {
        get { return _sortingGroupTransform; }
    }

    public GameObject[] outlineRenderersParents;
    public Renderer[] outlineTheseRenderers;

    public bool _useObjectTargets;
    public ObjectTarget _rendererTarget;

    void Awake()
    {
        // With no parent objects and no target, the serialized outlineTheseRenderers array is kept
        // as it is.
        if (outlineRenderersParents.Length == 0 && _rendererTarget == null) { return; }
        List<Renderer> outlineThese = new List<Renderer>();
        for (int i = 0; i < outlineRenderersParents.Length; i++)
        {
            GameObject go = outlineRenderersParents[i];
            outlineThese.AddRange(go.GetComponentsInChildren<Renderer>());
        }

        // Explicit renderers are taken out of the child list and appended again at the end, so
        // each one appears after the children rather than twice.
        for (int i = 0; i < outlineTheseRenderers.Length; i++)
        {
            if (outlineThese.Contains(outlineTheseRenderers[i]))
            {
                outlineThese.Remove(outlineTheseRenderers[i]);
            }
        }

        if (_rendererTarget != null)
        {
            // The renderer on the target closest to this transform is added.
            outlineThese.Add(_rendererTarget.GetClosestTarget(transform).GetComponent<Renderer>());
        }

        outlineThese.AddRange(outlineTheseRenderers);

        outlineTheseRenderers = outlineThese.ToArray();
    }

    private int CalculateSortingLayerInt(string layerName)
    {
        // Returns the position of the name in Unity's sorting layer name list, or 0 when the name
        // is not found. An unknown layer therefore counts as the first one.
        for (int i = 0; i < SortingLayer.sortingLayerStringArray.Length; i++)
        {
            if (SortingLayer.sortingLayerStringArray[i] == layerName)
            {
                return i;
            }
        }

        return 0;
    }

    public bool ShouldRender(Renderer renderer)
    {
        // Null renderers are always skipped. Disabled renderers are skipped only when
        // _ignoreDisabledRenderer is set.
        if (renderer == null || (_ignoreDisabledRenderer && !renderer.enabled)) { return false; }

        return true;
    }

    public void UpdateOutlinable()
    {
        if (!_manualSorting)
        {
            bool hasInitialized = false;

            // The first renderer that passes becomes the candidate. A later renderer replaces it
            // if it has a higher layer index, or the same layer with a higher order, or the same
            // layer and order with a smaller z.
            for (int i = 0; i < outlineTheseRenderers.Length; i++)
            {
                Renderer rd = outlineTheseRenderers[i];

                if (ShouldRender(rd))
                {
                    // An enabled SortingGroup above the renderer supplies its own layer and order,
                    // because the group sorts as a unit. A disabled group is ignored.
                    SortingGroup sg = rd.GetComponentInParent<SortingGroup>();
                    if (sg && !sg.enabled)
                    {
                        sg = null;
                    }

                    int curSortingOrder = sg ? sg.sortingOrder : rd.sortingOrder;
                    // With a group, the nearer of the group's z and the renderer's z is used.
                    float curPosition = sg ? Mathf.Min(sg.transform.position.z, rd.transform.position.z) : rd.transform.position.z;
                    string curSortingLayerName = sg ? sg.sortingLayerName : rd.sortingLayerName;
                    int curSortingLayer = CalculateSortingLayerInt(curSortingLayerName);
                    int rdSortingLayer = CalculateSortingLayerInt(rd.sortingLayerName);

                    if (!hasInitialized)
                    {
                        _sortingLayer = (SortingLayerEnum)CalculateSortingLayerInt(rd.sortingLayerName);
                        _orderInLayer = rd.sortingOrder;
                        _zPosition = rd.transform.position.z;
                        _pivotPoint = rd.transform;
                        _mainRenderer = rd;
                        _sortingGroupTransform = sg ? sg.transform : null;
                        hasInitialized = true;
                        continue;
                    }

                    // Renderers in the candidate's own group are compared by their own values,
                    // since the group's values would tie.
                    if (sg != null && _sortingGroupTransform == sg.transform)
                    {
                        if (rdSortingLayer > (int)_sortingLayer || (rdSortingLayer == (int)_sortingLayer && rd.sortingOrder > _orderInLayer) ||
                            ((rdSortingLayer) == (int)_sortingLayer && _orderInLayer == rd.sortingOrder && rd.transform.position.z < _zPosition))
                        {
                            _sortingLayer = (SortingLayerEnum)rdSortingLayer;
                            _orderInLayer = rd.sortingOrder;
                            _zPosition = rd.transform.position.z;
                            _pivotPoint = rd.transform;
                            _mainRenderer = rd;
                        }
                        continue;
                    }

                    // The comparison uses the group-adjusted values, but the values stored on a
                    // win come from rd itself. For example, a candidate on layer 1 loses to a
                    // renderer whose group is on layer 2, and _sortingLayer then takes rd's own
                    // layer.
                    if (curSortingLayer > (int)_sortingLayer || (curSortingLayer == (int)_sortingLayer && curSortingOrder > _orderInLayer) ||
                        ((curSortingLayer) == (int)_sortingLayer && _orderInLayer == curSortingOrder && curPosition < _zPosition))
                    {
                        _sortingLayer = (SortingLayerEnum)rdSortingLayer;
                        _orderInLayer = rd.sortingOrder;
                        _zPosition = rd.transform.position.z;
                        _pivotPoint = rd.transform;
                        _mainRenderer = rd;
                        _sortingGroupTransform = sg ? sg.transform : null;
                    }
                }
            }
        }
        else
        {
            // Manual mode needs at least one renderer in the array.
            _mainRenderer = outlineTheseRenderers[0];
        }

        // If no renderer passed ShouldRender, the earlier or serialized layer is kept and only the
        // name is refreshed.
        _sortingLayerName = SortingLayer.sortingLayerStringArray[(int)_sortingLayer];
    }

    /// <summary>
    /// Returns true when every renderer in this array appears at the same index in other's array.
    /// Extra entries on the other side are allowed, so [a,b] matches [a,b,c], but [a,b] does not
    /// match [b,a].
    /// </summary>
    public bool IsEqualTo(Outlinable other)
    {
        if (other == null)
        {
            return false;
        }

        for (int i = 0; i < outlineTheseRenderers.Length; ++i)
        {
            if (other.outlineTheseRenderers.Length <= i)
            {
                return false;
            }

            if (other.outlineTheseRenderers[i] != outlineTheseRenderers[i])
            {
                return false;
            }
        }

        return true;
    }
}
