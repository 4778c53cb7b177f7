/*
 * Serves as a target an empty GameObject moved to a random point from CollidersSpawner within
 * _colliderHolder. The point is made in Awake and moved again when a target is requested more than
 * _regenerationTime seconds after the last move; both getters ignore their arguments.
 */
using UnityEngine;

public class RandomRegionTarget : ObjectTarget
{
    public float _regenerationTime = 4.0f;

    public GameObject _colliderHolder;

    private GameObject _target = null;
    private float _lastGenerationTime = 0.0f;

    public void OnDestroy()
    {
        //All destruction calls seem to happen on the main thread... may need to add a safe guard if find out otherwise
        if (_target != null) { GameObject.Destroy(_target); }
    }

    public void Awake()
    {
        UpdateTarget();
    }

    public override GameObject GetTarget()
    {
        // Measured from level load: with _regenerationTime 4 and the last move at 10, a request at
        // 14.5 moves the point.
        if ((Time.timeSinceLevelLoad - _lastGenerationTime) > _regenerationTime)
        {
            UpdateTarget();
        }

        return _target;
    }

    public override GameObject GetClosestTarget(Transform requestSource, float maxDistance)
    {
        if ((Time.timeSinceLevelLoad - _lastGenerationTime) > _regenerationTime)
        {
            UpdateTarget();
        }

        return _target;
    }

    private void UpdateTarget()
    {
        // Unity's null check is also true for a destroyed object, so a point destroyed elsewhere
        // is recreated here.
        if (_target == null)
        {
            _target = new GameObject();

            //Parent to the current level
            if(LevelTransitioner.GetInstance() != null &&
                LevelTransitioner.GetInstance().CurrentLevel != null)
            {
                _target.transform.parent = LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder;
            }

            _target.name = "RegionTargetPoint";
        }

        _target.transform.position = CollidersSpawner.FindRandomPointInColliders(_colliderHolder.transform, false);

        _lastGenerationTime = Time.timeSinceLevelLoad;
    }
}
