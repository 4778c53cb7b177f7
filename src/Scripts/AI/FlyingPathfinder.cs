/*
 * Builds and caches, per edge collider, the other edge colliders a flying agent can reach. These
 * are any within an 800-unit square around its centre whose centre-to-centre line is not crossed
 * by a level-bound collider.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyingPathfinder : Pathfinder {
    protected override List<SurfaceConnection> GetSurfaceContacts(EdgeCollider2D surface) {
        if(_gameGraph.ContainsKey(surface)) {
            return _gameGraph[surface];
        }

        List<SurfaceConnection> connections = new List<SurfaceConnection>();

        int overlapCount = Physics2D.OverlapBoxNonAlloc(surface.bounds.center, Vector3.one * 800f, 0f, _touchingColliders, 1 << (int)Layers.Type.EDGE_COLLIDER);
        // The number of results is capped by the length of _touchingColliders.
        for (int index = 0; index < overlapCount; ++index) {
            EdgeCollider2D touching = _touchingColliders[index] as EdgeCollider2D;
            if (touching != surface) {
                Vector2 direction = touching.bounds.center - surface.bounds.center;
                RaycastHit2D hit = Physics2D.Raycast(surface.bounds.center, direction.normalized, direction.magnitude, 1 << (int)LayerType.LEVEL_BOUND);
                if (hit.collider == null) {
                    SurfaceConnection connection = new SurfaceConnection();
                    connection.otherSurface = touching;
                    // The connection point is the midpoint of the two centres; for example, (0,0)
                    // and (10,4) give (5,2).
                    connection.connectionPoint = Vector2.Lerp(surface.bounds.center, touching.bounds.center, 0.5f);
                    connections.Add(connection);
                }
            }
        }
        _gameGraph.Add(surface, connections);

        return connections;
    }
}
