/*
 * Registers itself with GameUtil on Awake and forwards each call to three pathfinders, the
 * Pathfinder, FlyingPathfinder and JumpingPathfinder, so all of them stay in step. Each call
 * reaches the three in the same order: marking dirty, enabling or disabling, and adding or
 * removing teleports, jump nodes and control nodes. UpdatePathfinding also marks the shared global
 * navigation graph dirty. Code that reads GameUtil.PathfinderManager depends on this Awake having
 * run first.
 */
using UnityEngine;

public class PathfinderManager : MonoBehaviour
{
    [SerializeField] private Pathfinder _pathfinder;
    [SerializeField] private FlyingPathfinder _flyingPathfinder;
    [SerializeField] private JumpingPathfinder _jumpingPathfinder;
    public NavigationGraph globalNavigationGraph;

    public Pathfinder Pathfinder => _pathfinder;
    public FlyingPathfinder FlyingPathfinder => _flyingPathfinder;
    public JumpingPathfinder JumpingPathfinder => _jumpingPathfinder;

    void Awake()
    {
        // A plain assignment, so if a second manager wakes later it replaces this one as the
        // instance GameUtil returns.
        GameUtil.PathfinderManager = this;
    }

    public void UpdatePathfinding()
    {
        // This method only raises the dirty flags and marks the graph dirty; it does no path or
        // graph rebuild itself.
        _pathfinder._isDirty = true;
        _flyingPathfinder._isDirty = true;
        _jumpingPathfinder._isDirty = true;
        globalNavigationGraph.MarkDirty();
    }

    public void EnablePathfinding()
    {
        // Unity stops calling update messages on disabled behaviours, so this pauses or resumes
        // the three pathfinders together.
        _pathfinder.enabled = true;
        _flyingPathfinder.enabled = true;
        _jumpingPathfinder.enabled = true;
    }

    public void DisablePathfinding()
    {
        _pathfinder.enabled = false;
        _flyingPathfinder.enabled = false;
        _jumpingPathfinder.enabled = false;
    }

    public void AddTeleport(Pathfinder.Teleport teleport)
    {
        // The same teleport object goes to all three. Removal should also go through this class so
        // none of them keeps a stale entry.
        _pathfinder.AddTeleport(teleport);
        _flyingPathfinder.AddTeleport(teleport);
        _jumpingPathfinder.AddTeleport(teleport);
    }

    public void RemoveTeleport(Pathfinder.Teleport teleport)
    {
        _pathfinder.RemoveTeleport(teleport);
        _flyingPathfinder.RemoveTeleport(teleport);
        _jumpingPathfinder.RemoveTeleport(teleport);
    }

    public void AddJumpNode(Pathfinder.JumpNode node)
    {
        _pathfinder.AddJumpNode(node);
        _flyingPathfinder.AddJumpNode(node);
        _jumpingPathfinder.AddJumpNode(node);
    }

    public void RemoveJumpNode(Pathfinder.JumpNode node)
    {
        _pathfinder.RemoveJumpNode(node);
        _flyingPathfinder.RemoveJumpNode(node);
        _jumpingPathfinder.RemoveJumpNode(node);
    }

    public void AddControlNode(Pathfinder.ControlNode node)
    {
        _pathfinder.AddControlNode(node);
        _flyingPathfinder.AddControlNode(node);
        _jumpingPathfinder.AddControlNode(node);
    }

    public void RemoveControlNode(Pathfinder.ControlNode node)
    {
        _pathfinder.RemoveControlNode(node);
        _flyingPathfinder.RemoveControlNode(node);
        _jumpingPathfinder.RemoveControlNode(node);
    }
}
