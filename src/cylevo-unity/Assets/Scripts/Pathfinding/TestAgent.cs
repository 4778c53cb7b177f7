/*
 * A simple BasePathfinder.IAgent that reports its own position and a destination transform, and
 * returns null for surface and filter queries. A coroutine started in Awake walks its transform
 * along pathfinder.currentPath. The pathfinder's events set flags that the coroutine polls. A
 * recompute breaks the walk so it restarts on the new path. An invalidation stops movement into
 * nodes whose incoming connection exists but is no longer active in the graph.
 */
using System.Collections;
using UnityEngine;

public class TestAgent : MonoBehaviour, BasePathfinder.IAgent
{
    public Transform destination;
    public BasePathfinder pathfinder;

    protected bool pathRecomputed = false;
    protected bool pathInvalidated = false;

    #region BasePathfinder.IAgent implementation
    public Vector3 CurrentDestinationOnGraph()
    {
        return destination.position;
    }

    public Vector3 CurrentPositionOnGraph()
    {
        return transform.position;
    }

    public NavigationGraph.Surface CurrentSurface()
    {
        return null;
    }

    public NavigationGraph.Surface CurrentDestinationSurface()
    {
        return null;
    }

    public IFilterer<NavigationGraph.SurfaceConnection> SurfaceConnectionFilter()
    {
        return null;
    }

    public void StartNavigating()
    {
        pathfinder.StartPathfinding(this);
    }

    public void StopNavigating()
    {
        pathfinder.StopPathfinding();
    }

    public void ForceUpdatePath()
    {
        pathfinder.UpdatePathfinding();
    }
    #endregion

    void Awake()
    {
        // Subscribes in Awake, so pathfinder must already be assigned when this object wakes.
        pathfinder.PathRecomputed += PathRecomputedCallback;
        pathfinder.PathInvalidated += PathInvalidatedCallback;

        StartCoroutine(AICoroutine());
    }

    private void PathRecomputedCallback()
    {
        pathRecomputed = true;
        pathInvalidated = false;
    }

    private void PathInvalidatedCallback()
    {
        pathInvalidated = true;
    }

    virtual protected IEnumerator AICoroutine()
    {
        while (true)
        {
            // Cleared on each outer pass, so an invalidation only affects the walk that follows
            // it.
            pathInvalidated = false;

            yield return new WaitForFixedUpdate();

            if (pathfinder.navigating)
            {
                if (pathfinder.searching)
                {
                    yield return new WaitUntil(() => { return !pathfinder.searching; });

                    // The search ended without a path, so this skips to the next pass.
                    if (pathfinder.currentPath == null)
                    {
                        continue;
                    }
                }
                else if (pathfinder.currentPath == null)
                {
                    // Requests a path. If none exists yet, the walk below is skipped and a later
                    // pass picks up the result.
                    pathfinder.UpdatePathfinding();
                }

                // Reset here so only a recompute that happens during this walk interrupts it.
                pathRecomputed = false;

                // Forward moves to the next node; a false result ends the walk.
                while (pathfinder.currentPath != null && pathfinder.currentPath.Forward())
                {
                    // Unity's Vector3 inequality is approximate, and MoveTowards lands exactly on
                    // the target once it is within one step, so this loop ends.
                    while (pathfinder.currentPath != null && CurrentPositionOnGraph() != pathfinder.currentPath.current.position)
                    {
                        if (!pathInvalidated || pathfinder.currentPath.current.incomingConnection == null || pathfinder.currentPath.current.incomingConnection.isActiveInGraph)
                        {
                            // Moves 0.05 units per fixed step, for example 2.5 units per second at
                            // a 0.02 second fixed step.
                            transform.position = Vector3.MoveTowards(transform.position, pathfinder.currentPath.current.position, 0.05f);
                        }

                        yield return new WaitForFixedUpdate();

                        if (pathRecomputed)
                        {
                            break;
                        }
                    }

                    if (pathRecomputed)
                    {
                        break;
                    }
                }

                if (CurrentPositionOnGraph() == CurrentDestinationOnGraph())
                {
                    // Idles at the destination until the agent or the destination moves.
                    yield return new WaitUntil(() =>
                    {
                        return CurrentPositionOnGraph() != CurrentDestinationOnGraph();
                    });
                }
            }
        }
    }
}
