/*
 * Picks a random child as the teleport point and, on enable, activates every listed object except
 * the one at the chosen index.
 */
using UnityEngine;

public class EnableTeleportersOnCondition : EnableGameObjectsOnCondition
{
    private int _currentTeleporterIndex = 0;
    public bool _deactivateAfterEnable = true;

    public Transform GetTeleportPoint()
    {
        var val = Random.Range(0, transform.childCount);
        currentTeleporterIndex = val;
        return transform.GetChild(currentTeleporterIndex);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (_deactivateAfterEnable)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With _deactivateAfterEnable set, the object switches itself off right after enabling and the
    /// base disable is skipped, so the listed objects stay as set.
    /// </summary>
    protected override void OnDisable()
    {
        if (!_deactivateAfterEnable)
        {
            base.OnDisable();
        }
    }

    protected override bool Condition(int index)
    {
        return !(_currentTeleporterIndex == index);
    }

    public int currentTeleporterIndex { get => _currentTeleporterIndex; set => _currentTeleporterIndex = value; }
}
