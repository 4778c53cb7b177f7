// The physics layers the pathfinding casts against.
public static class Layers
{
    public enum Type
    {
        EDGE_COLLIDER = (int)LayerType.NAVIGATION,
        OBSTACLE = (int)LayerType.COLLIDE_ENVIRONMENT
    }
}
