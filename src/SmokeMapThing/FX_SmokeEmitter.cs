/*
 * Registers this object's Renderer in a static per-zone list that SmokeRenderZone draws as
 * emitters, keeping membership in step with enable state and zone id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FX_SmokeEmitter : MonoBehaviour
{
    static Dictionary<int, List<Renderer>> RendererLists;


    public int smokeRenderZoneId;
    /// <summary>
    /// Zone id of the list the renderer currently sits in, so a move removes it from the old list
    /// before adding it to the new one.
    /// </summary>
    int         internalRenderZoneId;

    public void SetSmokeRenderZoneId(int i)
    {
        smokeRenderZoneId   = i;
        if (enabled)
            MoveToUpdatedRenderList();
    }

    /// <summary>
    /// Returns the list for a zone id, creating and storing an empty one when absent, so callers
    /// never get null.
    /// </summary>
    public static List<Renderer> GetRendererList(int i)
    {
        if (RendererLists == null)
            RendererLists       = new Dictionary<int, List<UnityEngine.Renderer>>();

        List<Renderer> l        = null;
        if (RendererLists.TryGetValue(i, out l))
            return l;

        l                       = new List<Renderer>();
        RendererLists.Add(i, l);

        return l;
    }

    private void OnEnable()
    {
        MoveToUpdatedRenderList();
    }

    private void OnDisable()
    {
        RemoveFromRenderList();
    }

    private void RemoveFromRenderList()
    {
        GetRendererList(internalRenderZoneId).Remove(GetComponent<Renderer>());
    }

    private void AddToRenderList()
    {
        if (!GetRendererList(internalRenderZoneId).Contains(GetComponent<Renderer>()))
            GetRendererList(internalRenderZoneId).Add(GetComponent<Renderer>());
    }

    /// <summary>
    /// Runs when inspector values change, so editing the zone id moves the renderer at once.
    /// </summary>
    private void OnValidate()
    {
        MoveToUpdatedRenderList();
    }

    void MoveToUpdatedRenderList()
    {
        RemoveFromRenderList();

        internalRenderZoneId    = smokeRenderZoneId;

        AddToRenderList();
    }
    
}
