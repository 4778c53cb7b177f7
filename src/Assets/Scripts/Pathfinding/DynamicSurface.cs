/*
 * Watches one navigation surface's collider and transform and calls NotifySurfaceHasChanged when
 * they differ from a stored snapshot. SurfaceGeneratedCallback supplies the surface and takes the
 * first snapshot, and until then Update does nothing. Each Update always compares the collider's
 * active state, and compares position, rotation, lossy scale and edge points only when their flags
 * are set. It refreshes the snapshot for whatever changed, so a frame with several changes
 * notifies once. Enabling or disabling the component also notifies.
 */
using UnityEngine;

public class DynamicSurface : MonoBehaviour, NavigationGraph.ISurfaceModifier
{
    public bool updateTransformPosition;
    public bool updateTransformRotation;
    public bool updateTransformScale;
    public bool updateEdgeColliderPoints;

    /// <summary>
    /// True only for the frame in which Update saw a change; reset at the start of every Update.
    /// </summary>
    public bool hasChanged { get; private set; }
    private NavigationGraph.Surface surface;

    private Vector3 cachedPosition;
    private Quaternion cachedRotation;
    private Vector3 cachedScale;
    private Vector2[] cachedPoints;
    private bool cachedColliderActive;

    public void SurfaceGeneratedCallback(NavigationGraph graph, NavigationGraph.Surface surface)
    {
        this.surface = surface;

        cachedPosition = transform.position;
        cachedRotation = transform.rotation;
        cachedScale = transform.lossyScale;
        // Counts as active only when the GameObject is active in the hierarchy and the collider
        // component is enabled.
        cachedColliderActive = surface.collider.gameObject.activeInHierarchy && surface.collider.isActiveAndEnabled;

        // Points are copied one by one into a separate array so later edits to the collider can be
        // compared against this snapshot.
        cachedPoints = new Vector2[surface.collider.pointCount];

        for (int i = 0; i < surface.collider.pointCount; ++i)
        {
            cachedPoints[i] = surface.collider.points[i];
        }
    }

    private void Update()
    {
        hasChanged = false;

        if (surface != null)
        {
            if (cachedColliderActive != (surface.collider.gameObject.activeInHierarchy && surface.collider.isActiveAndEnabled))
            {
                hasChanged = true;
                cachedColliderActive = surface.collider.gameObject.activeInHierarchy && surface.collider.isActiveAndEnabled;
            }

            if (updateTransformPosition && transform.position != cachedPosition)
            {
                hasChanged = true;
                cachedPosition = transform.position;
            }

            if (updateTransformRotation && transform.rotation != cachedRotation)
            {
                hasChanged = true;
                cachedRotation = transform.rotation;
            }

            if (updateTransformScale && transform.lossyScale != cachedScale)
            {
                hasChanged = true;
                cachedScale = transform.lossyScale;
            }

            if (updateEdgeColliderPoints)
            {
                bool pointsChanged = false;
                // A different point count is a change without comparing points; otherwise the
                // first differing point ends the scan. Example: 4 cached points against 5 current
                // ones counts as a change.
                if (surface.collider.pointCount == cachedPoints.Length)
                {
                    for (int i = 0; i < surface.collider.pointCount; ++i)
                    {
                        if (surface.collider.points[i] != cachedPoints[i])
                        {
                            pointsChanged = true;
                            break;
                        }
                    }
                }
                else
                {
                    pointsChanged = true;
                }

                if (pointsChanged)
                {
                    hasChanged = true;
                    cachedPoints = new Vector2[surface.collider.pointCount];

                    for (int i = 0; i < surface.collider.pointCount; ++i)
                    {
                        cachedPoints[i] = surface.collider.points[i];
                    }
                }
            }
        }

        // Only reached with a non-null surface, since hasChanged stays false otherwise.
        if (hasChanged)
        {
            surface.NotifySurfaceHasChanged();
        }
    }

    /// <summary>
    /// Notifies unconditionally once a surface is known; OnDisable below does the same.
    /// </summary>
    private void OnEnable()
    {
        if (surface != null)
        {
            surface.NotifySurfaceHasChanged();
        }
    }

    private void OnDisable()
    {
        if (surface != null)
        {
            surface.NotifySurfaceHasChanged();
        }
    }
}
