/*
 * Each time this object is enabled, marks every pathfinder and the global navigation graph dirty
 * through the manager.
 */
using UnityEngine;

public class UpdatePathfindingOnEnable : MonoBehaviour 
{
    void OnEnable()
    {
        GameUtil.PathfinderManager.UpdatePathfinding();
    }
}
