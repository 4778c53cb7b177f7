using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

// Because most things are fallen, we don't have a good way to build fallen rubble by hand, we won't have automatic passthough mergers for the environment...
// This code does the work of trying to find the borders of employ passthrough, building a contiguous polygon collider, and snapping mergeable passthrough together
// By "mergeable" we mean that the edges of the passthrough from slightly differen collider boxes are close enough to be merged
public class PassthroughMerger : MonoBehaviour
{
    /// <summary>
    /// The buffer is shared by every instance, and only the first 10 overlaps of a query are seen.
    /// </summary>
    protected static Collider2D[] _overlapBuffer = new Collider2D[10];

    [Tooltip("If two colliders don't overlap exactly, this will check an additional x units to either side")]
    public float _horizontalExtendedRange = 0.5f;
    public float _maxColliderAngleDeg = 3f;
    public float _targetMinSeparationDistance = 2f;
    public Transform _spawnedCollidersContainer;

    protected List<BoxCollider2D> _originalColliders = new List<BoxCollider2D>();   // easier to track each individual collider from our network, instead of making a very convoluted cannibalised box collider network

    private void OnEnable()
    {
        GameUtil.PassthroughMerger = this;
    }

    private void OnDisable()
    {
        // Disabling restores the original boxes, so the level still collides without the merged
        // polygons.
        RevertMerge();
        GameUtil.PassthroughMerger = null;
    }

    private void OnDestroy()
    {
        RevertMerge();

        GameUtil.PassthroughMerger = null;
    }


    private void OnPathfindingRebuilt(NavigationGraph graph)
    {
        MergePassthroughs();
    }

    public void RevertMerge()
    {
        var mergedColliders = _spawnedCollidersContainer.GetComponentsInChildren<PolygonCollider2D>();

        for (int i = 0; i < mergedColliders.Length; i++)
        {
            if (mergedColliders[i] != null)
            {
                // Destroy is deferred in play mode. Outside play mode only DestroyImmediate
                // removes the object.
                if (Application.isPlaying)
                    Destroy(mergedColliders[i].gameObject);
                else
                    DestroyImmediate(mergedColliders[i].gameObject);
            }
        }

        // enable back the old colliders
        foreach (var collider in _originalColliders)
        {
            if (collider != null)
                collider.enabled = true;
        }

        // Clearing the list keeps a later revert from re-enabling boxes that belong to a newer
        // merge.
        _originalColliders.Clear();
    }

    public void MergePassthroughs()
    {
        var passthroughs = GetAllActivePassthroughs();

        // build a list of islands
        var borderIslands = FindAllOrderedIslands(passthroughs);

        foreach (var island in borderIslands)
        {
            MergeIsland(island);

            // disable old box collider
            foreach (var collider in island)
            {
                // only have to do this if it's more than two colliders
                if (island.Count >= 2)
                {
                    // Single-box islands are never merged, so their box stays enabled and is not
                    // tracked for revert.
                    _originalColliders.Add(collider);
                    collider.enabled = false;
                }
            }
        }
    }

    public void RemergePassthroughs()
    {
        // Revert first, because disabled boxes fail the isActiveAndEnabled check and would not be
        // found again.
        RevertMerge();
        MergePassthroughs();
    }

    private List<BoxCollider2D> GetAllActivePassthroughs()
    {
        List<BoxCollider2D> passthroughs = new List<BoxCollider2D>();

        var allColliders = GameObject.FindObjectsOfType<BoxCollider2D>(); // building a total grid of all platforms is much easier that doing a whole lotta raycasting

        foreach (var collider in allColliders)
        {
            if (collider.gameObject.layer == (int)LayerType.PASSTHROUGH && collider.isActiveAndEnabled)
            {
                // DeltaAngle folds 359 degrees to -1, so the absolute value is 1.
                float angle = Mathf.Abs(Mathf.DeltaAngle(collider.transform.eulerAngles.z, 0f));
                if (angle <= _maxColliderAngleDeg)
                {
                    // verify that it's not on a movingplatform - this has a ~9999% success rate but we can change it to deep raycast or something to be better later

                    if (collider.GetComponent<MovingPlatform>() != null)
                        continue;
                    if (collider.transform.parent != null && collider.transform.parent.GetComponent<MovingPlatform>() != null)
                        continue;

                    if (collider.GetComponent<MovingPlatform.MovingPlatformInternal>() != null)
                        continue;
                    if (collider.transform.parent != null && collider.transform.parent.GetComponent<MovingPlatform.MovingPlatformInternal>() != null)
                        continue;

                    passthroughs.Add(collider);
                }
            }
        }

        return passthroughs;
    }

    // A group of colliders that would all connect well into the same big mesh.
    private List<List<BoxCollider2D>> FindAllOrderedIslands(List<BoxCollider2D> colliders)
    {
        HashSet<BoxCollider2D> visited = new HashSet<BoxCollider2D>();
        List<List<BoxCollider2D>> islands = new List<List<BoxCollider2D>>();

        foreach (var collider in colliders)
        {
            if (!visited.Contains(collider))
            {
                List<BoxCollider2D> island = new List<BoxCollider2D>();
                Queue<BoxCollider2D> queue = new Queue<BoxCollider2D>();

                queue.Enqueue(collider);

                while (queue.Count > 0)
                {
                    var currentCollider = queue.Dequeue();
                    // One collider can be queued by several neighbours, so the visited check is
                    // repeated at dequeue.
                    if (!visited.Contains(currentCollider))
                    {
                        island.Add(currentCollider);
                        visited.Add(currentCollider);

                        var neighbors = GetNeighbors(currentCollider, colliders);
                        foreach (var neighbor in neighbors)
                        {
                            queue.Enqueue(neighbor);
                        }
                    }
                }

                // sort island
                island.Sort((a, b) =>
                {
                    Vector2 aWorldPos = (Vector2)a.transform.position + a.offset;
                    Vector2 bWorldPos = (Vector2)b.transform.position + b.offset;

                    float axPos = aWorldPos.x;
                    float bxPos = bWorldPos.x;

                    return axPos.CompareTo(bxPos);
                });

                islands.Add(island);
            }
        }

        return islands;
    }

    private List<BoxCollider2D> GetNeighbors(BoxCollider2D collider, List<BoxCollider2D> whitelist = null)
    {
        // TransformVector applies scale and rotation. The extra range is added along world x after
        // that.
        Vector2 localSize = collider.transform.TransformVector(collider.size); // convert to another var so we don't modify the actual size
        localSize.x += 2f * _horizontalExtendedRange;  // add more x range to account for non perfect overlaps

        // The query also returns the collider itself, which the visited set in the island search
        // skips.
        int results = Physics2D.OverlapBoxNonAlloc((Vector2)collider.transform.position + collider.offset, localSize, collider.transform.eulerAngles.z, _overlapBuffer, 1 << (int)LayerType.PASSTHROUGH);
        List<BoxCollider2D> neighbors = new List<BoxCollider2D>();

        for (int i = 0; i < results; i++)
        {
            var box2D = _overlapBuffer[i] as BoxCollider2D;
            // The object cast checks for a real null reference. "as" gives null for any collider
            // that is not a box.
            if ((object)box2D != null)
            {
                // The whitelist keeps tilted and moving-platform boxes out of islands even though
                // they share the layer.
                if (whitelist == null || whitelist.Contains(box2D))
                {
                    neighbors.Add(box2D);
                }
            }
        }

        return neighbors;
    }

    #region -- MERGING --

    private void MergeIsland(List<BoxCollider2D> island)
    {
        // An island of one keeps its own box collider and gets no polygon.
        if (island.Count < 2) { return; }

        var go = new GameObject("Merged Collider");
        go.transform.parent = _spawnedCollidersContainer;
        // The points are world coordinates, which the polygon reads as local ones, so this object
        // sits at the world origin.
        go.transform.position = Vector3.zero;
        go.layer = (int)LayerType.PASSTHROUGH;

        PolygonCollider2D mergedCollider = go.AddComponent<PolygonCollider2D>();

        // check to see if the pieces of the island are one way - if any of them are, make the entire merged island one way
        PlatformEffector2D effector = null;
        foreach (var collider in island)
        {
            // The first effector found in sort order supplies all the copied settings.
            effector = collider.GetComponent<PlatformEffector2D>();
            if (effector != null)
                break;
        }

        if (effector != null)
        {
            PlatformEffector2D mergedEffector = go.AddComponent<PlatformEffector2D>();
            mergedEffector.useOneWay = effector.useOneWay;
            mergedEffector.surfaceArc = effector.surfaceArc;
            mergedEffector.sideArc = effector.sideArc;
            mergedEffector.useColliderMask = effector.useColliderMask;

            // Without this flag the effector has no effect on the polygon.
            mergedCollider.usedByEffector = true;
        }

        List<Vector2> points = new List<Vector2>();
        for (int i = 0; i < island.Count; i++)
        {
            Vector2 topLeft = island[i].transform.TransformPoint(island[i].offset + new Vector2(-island[i].size.x / 2, island[i].size.y / 2));
            Vector2 topRight = island[i].transform.TransformPoint(island[i].offset + new Vector2(island[i].size.x / 2, island[i].size.y / 2));
            points.Add(topLeft);
            points.Add(topRight);
        }
        // The bottom edge is walked back from right to left, so the outline closes without
        // crossing itself.
        for (int i = island.Count - 1; i >= 0; i--)
        {
            Vector2 botLeft = island[i].transform.TransformPoint(island[i].offset + new Vector2(island[i].size.x / 2, -island[i].size.y / 2));
            Vector2 botRight = island[i].transform.TransformPoint(island[i].offset + new Vector2(-island[i].size.x / 2, -island[i].size.y / 2));
            points.Add(botLeft);
            points.Add(botRight);
        }

        // Top points sit at 2k (left) and 2k+1 (right) for box k, so odd i pairs box k's right
        // corner with box k+1's left corner. With a target of 2 and a gap of 0.5, diff is 1.5 and
        // each corner moves 0.75, leaving a gap of 2.
        for (int i = 1; i < island.Count * 2 - 1; i += 2)
        {
            // if rightmost top vert is to the RIGHT of the next leftmost vert (i.e. points backwards), swap their x positions
            if (points[i].x > points[i + 1].x)
            {
                float firstX = points[i].x;
                points[i] = new Vector2(points[i + 1].x, points[i].y);
                points[i + 1] = new Vector2(firstX, points[i + 1].y);
            }

            // if the top verts x-distance is below the minimum separation distance, expand it backwards this way AND expand the lefthand vert backwards this way
            if (points[i + 1].x - points[i].x < _targetMinSeparationDistance)
            {
                float diff = _targetMinSeparationDistance - (points[i + 1].x - points[i].x);
                points[i] = new Vector2(points[i].x - diff / 2, points[i].y);
                points[i + 1] = new Vector2(points[i + 1].x + diff / 2, points[i + 1].y);
            }
        }

        // check the other side (bottom verts)
        for (int i = island.Count * 2 + 1; i < island.Count * 4 - 1; i += 2)
        {
            // if rightmost bottom vert is to the LEFT of the next vert (i.e. points backwards), swap their x positions
            if (points[i].x < points[i + 1].x)
            {
                float firstX = points[i].x;
                points[i] = new Vector2(points[i + 1].x, points[i].y);
                points[i + 1] = new Vector2(firstX, points[i + 1].y);
            }

            // if the bottom verts x-distance is below the minimum separation distance, expand it backwards this way AND expand the lefthand vert backwards this way
            if (points[i].x - points[i + 1].x < _targetMinSeparationDistance)
            {
                float diff = _targetMinSeparationDistance - (points[i].x - points[i + 1].x);
                points[i] = new Vector2(points[i].x + diff / 2, points[i].y);
                points[i + 1] = new Vector2(points[i + 1].x - diff / 2, points[i + 1].y);
            }
        }

        mergedCollider.points = points.ToArray();
    }

    #endregion
}
