using UnityEngine;

[ExecuteInEditMode]
public class LinkLineRendererToPolygonCollider : MonoBehaviour
{
    public PolygonCollider2D _polygonCollider;

    public LineRenderer _lineRenderer;

    private void Start()
    {
        // Only active in the editor; in play mode the component switches itself off at Start.
        if(Application.isPlaying)
        {
            //In editor hook it up, but have it disabled in game (to save processes)
            enabled = false;
        }
    }
}
