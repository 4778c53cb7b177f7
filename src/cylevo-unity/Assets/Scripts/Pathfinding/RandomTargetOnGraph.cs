/*
 * Supplies a target object whose position is set to a random point from the manager's Pathfinder.
 * This happens once at Start and then every _changeTargetTime seconds. Both target getters return
 * that one object, which is created on demand under the scene root.
 */
using UnityEngine;

/// <summary>
/// Provides a random point on the current Navigation Graph as a target
/// </summary>
public class RandomTargetOnGraph : ObjectTarget 
{
    public float _changeTargetTime = 10f;

    private GameObject _targetPoint;

    private void Start()
    {
        UpdateTarget();
        if (_changeTargetTime > 0f)
        {
            // The first repeat comes after a random delay. With 10 seconds, it lands between 0 and
            // 10 seconds and then recurs every 10. A value of zero or less sets the point only
            // once.
            InvokeRepeating("UpdateTarget", Random.value * _changeTargetTime, _changeTargetTime);
        }
    }

    private void UpdateTarget()
    {
        ValidateInternalTargetObject();
        _targetPoint.transform.position = GameUtil.PathfinderManager.Pathfinder.GetRandomPoint();
    }

    public override GameObject GetClosestTarget(Transform requestSource, float maxDistance = float.MaxValue)
    {
        ValidateInternalTargetObject();
        return _targetPoint;
    }

    public override GameObject GetTarget()
    {
        ValidateInternalTargetObject();
        return _targetPoint;
    }

    void ValidateInternalTargetObject()
    {
        if (_targetPoint == null)
        {
            _targetPoint = new GameObject();
            _targetPoint.transform.parent = transform.root;
        }
    }
}
