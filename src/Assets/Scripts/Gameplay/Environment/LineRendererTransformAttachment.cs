/*
 * Each frame after updates, and also in the editor, copies the followed transform's world position
 * into one point of the attached line renderer, skipping out-of-range indices or a missing target.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[ExecuteInEditMode]
public class LineRendererTransformAttachment : MonoBehaviour {
    public int pointIndex;
    public Transform followTransform;
    LineRenderer lRenderer;

    void Awake(){
        lRenderer = GetComponent<LineRenderer>();
    }

    void LateUpdate(){
        if(lRenderer != null && pointIndex < lRenderer.positionCount && pointIndex >= 0 && followTransform != null){
            var newPosition = followTransform.position;
            if(!lRenderer.useWorldSpace)
            {
                // Local-space lines need the point in the renderer's own space.
                newPosition = lRenderer.transform.InverseTransformPoint(newPosition);
            }
            lRenderer.SetPosition(pointIndex, newPosition);
        }
    }
}
