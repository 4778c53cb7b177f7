/*
 * A typed, prioritised spawn location that registers with GameUtil.SpawnPointsManager while
 * enabled and unregisters on disable. Equality compares world position, type, spirit type and
 * priority. CompareTo looks only at _priority, in ascending order, so sorting puts the lowest
 * value first.
 */
using System;
using UnityEngine;

public class SpawnPoint : MonoBehaviour, IComparable
{
    public SpawnPointTypeStruct _type;
    public int _priority;

    void OnEnable()
    {
        GameUtil.SpawnPointsManager.AddSpawnPoint(this);
    }

    void OnDisable()
    {
        GameUtil.SpawnPointsManager.RemoveSpawnPoint(this);
    }

    public override bool Equals(object other)
    {
        SpawnPoint otherSP = other as SpawnPoint;
        return (
            transform.position == otherSP.transform.position &&
            _type.type == otherSP._type.type &&
            _type.spiritType == otherSP._type.spiritType &&
            _priority == otherSP._priority);
    }

    public override int GetHashCode()
    {
        // The summed position is truncated to an int, and the type, spirit type and priority are
        // added with weights of 10, 100 and 1000. Points equal under Equals share all these values
        // and so share a hash.
        return
            (int)(transform.position.x + transform.position.y + transform.position.z) +
            (int)_type.type * 10 +
            (int)_type.spiritType * 100 +
            _priority * 1000;
    }

    public int CompareTo(object obj)
    {
        SpawnPoint otherSP = obj as SpawnPoint;
        return _priority.CompareTo(otherSP._priority);
    }
}
