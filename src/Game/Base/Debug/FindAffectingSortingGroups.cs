/*
 * Keeps an inspector-visible list of SortingGroup snapshots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class FindAffectingSortingGroups : MonoBehaviour
{
    [System.Serializable]
    public class AffectingSortingGroup
    {
        public SortingGroup sortingGroup;
        public string layer;
        public float order;
        public bool isActive;

        /// <summary>
        /// Copies layer name, order and active state at construction, so later changes to the group
        /// do not show in this entry.
        /// </summary>
        public AffectingSortingGroup(SortingGroup group)
        {
            sortingGroup = group;
            layer = group.sortingLayerName;
            order = group.sortingOrder;
            isActive = group.isActiveAndEnabled;
        }

    }

    public List<AffectingSortingGroup> _affectingSortingGroups;

}
