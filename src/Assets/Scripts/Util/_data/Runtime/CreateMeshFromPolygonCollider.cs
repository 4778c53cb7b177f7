/*
 * Turns a PolygonCollider2D outline into a mesh on the same object: the collider points plus
 * offset become vertices, Triangulator supplies the triangle indices, and UVs are scaled to the
 * collider's bounds brought back into local space. A MeshRenderer and MeshFilter are added when
 * missing, and an existing shared mesh is cleared and refilled rather than replaced. Reinitialize
 * only detaches the filter's mesh.
 */
using UnityEngine;

//This should get you a polygon collider generated mesh that will fit a stretched out bounding box at your collider
// with regards to whatever transform scale you have.
public class CreateMeshFromPolygonCollider : MonoBehaviour
{
    public enum UVMode
    {
        BOX = 0,
        VERTICAL,
    }

    [HideInInspector]
    public int _creatingObjectInstanceID = 0;

    public bool _leaveColliderEnabled = false;
    public bool _createNewMeshEvenIfPrefab = false;
    public UVMode _uvMode;

    [HideInInspector]
    public string _assetDatapath = string.Empty;

    public void Reinitialize()
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

        if (meshFilter != null)
        {
            meshFilter.mesh = null;
        }
    }

    /// <summary>
    /// With no collider passed, the one on this object is used; when none is found the call does
    /// nothing.
    /// </summary>
    public void CreateMesh(bool generateAsset = true, PolygonCollider2D polygon = null)
    {
        if (polygon == null)
        {
            polygon = GetComponent<PolygonCollider2D>();
        }

        if (polygon == null)
        {
            return;
        }

        bool wasEnabled = polygon.enabled;

        // The collider is switched on while its bounds are read; at the end it stays on only if it
        // was on before and _leaveColliderEnabled is set.
        polygon.enabled = true;

        //Get un-transformed bounds
        Bounds bounds = polygon.bounds;           
        // polygon.bounds is in world space; moving the center into local space and dividing the
        // extents by lossyScale lines the box up with the local vertices built below.
        bounds.center = transform.InverseTransformPoint(bounds.center);
        bounds.extents = new Vector3(bounds.extents.x / transform.lossyScale.x,
                                     bounds.extents.y / transform.lossyScale.y,
                                     bounds.extents.z / transform.lossyScale.z);

        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

        if (meshRenderer == null)
        {
            gameObject.AddComponent<MeshRenderer>();
        }

        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        // A reused shared mesh changes for every object referencing it; Clear below empties it
        // first so the new vertex and triangle arrays never meet stale data.
        Mesh mesh = (meshFilter.sharedMesh == null) ? new Mesh() : meshFilter.sharedMesh;

        Triangulator tri = new Triangulator(polygon.points);
        int[] indices = tri.Triangulate();

        Vector3[] vertices = new Vector3[polygon.points.Length];
        Vector2[] uvs = new Vector2[polygon.points.Length];

        for (int i = 0; i < polygon.points.Length; i++)
        {
            vertices[i] = polygon.points[i] + polygon.offset;
            uvs[i] = GetUVCoordinate(vertices[i], bounds);
        }

        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = indices;
        mesh.uv = uvs;
        Color[] colors = new Color[polygon.points.Length];

        for (int i = 0; i < colors.Length; i++)
            colors[i] = Color.white;

        mesh.colors = colors;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        meshFilter.sharedMesh = mesh;

        polygon.enabled = _leaveColliderEnabled & wasEnabled;
    }

    /// <summary>
    /// BOX maps the bounds onto 0..1 on both axes: with center x 0 and extents x 2, a point at x 1
    /// gives u = 0.5 * 1 / 2 + 0.5 = 0.75. VERTICAL keeps that v but sets u to 0 left of local x 0
    /// and 1 otherwise; any other mode falls back to BOX.
    /// </summary>
    private Vector2 GetUVCoordinate(Vector2 point, Bounds bounds)
    {
        switch (_uvMode)
        {
            case UVMode.VERTICAL:
                {
                    return new Vector2(((point.x < 0) ? 0.0f : 1.0f),
                        ((0.5f * (point.y - bounds.center.y) / bounds.extents.y) + 0.5f));
                }

            default:
            case UVMode.BOX:
                {
                    return new Vector2(((0.5f * (point.x - bounds.center.x) / bounds.extents.x) + 0.5f),
                        ((0.5f * (point.y - bounds.center.y) / bounds.extents.y) + 0.5f));
                }
        }
    }
}
