/*
 * On Awake, sets this sprite's sorting order one above its parent's sprite, for example 4 becomes
 * 5, so it draws on top.
 */
using UnityEngine;

public class OrderInLayerAboveParent : MonoBehaviour
{
    void Awake()
    {
        tk2dBaseSprite baseMeshChild = GetComponent<tk2dBaseSprite>();
        // A parent transform is required here, because transform.parent is used without a null
        // check.
        tk2dBaseSprite baseMeshParent = transform.parent.GetComponent<tk2dBaseSprite>();

        // If either object lacks a tk2d sprite, the order is left as it is. It is set only once
        // and does not follow later changes to the parent.
        if (baseMeshChild != null && baseMeshParent != null)
        {
            int parentOrder = baseMeshParent.SortingOrder;

            baseMeshChild.SortingOrder = parentOrder + 1;
        }
    }
}
