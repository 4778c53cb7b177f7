/*
 * Moves _target to a position chosen from _types, trying each entry in order. AGENDA_TARGET
 * entries use the active entry of the Agenda found in the target's children; other entries ask
 * SpawnPointsManager for the best point of that type and spirit type. If no entry gives a position
 * the target stays where it is. The move runs in Start when no level is loading, unless
 * _disableUseOnStart is set, or on LevelTransitioner's LevelReady when enabled during loading,
 * unless _disableAutoUse is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class UseSpawnPoint : MonoBehaviour
{
    public GameObject _target;
    public List<SpawnPointTypeStruct> _types = new List<SpawnPointTypeStruct>();
    public bool _forceZValue;
    [Tooltip("If false, target will be place on the spawn point once loading is complete")]
    public bool _disableAutoUse;
    public bool _disableUseOnStart;

    /// <summary>
    /// Subscribes only while a load is in progress; OnDisable unsubscribes whenever auto use is on,
    /// and removing a handler that was never added leaves a C# event unchanged.
    /// </summary>
    void OnEnable()
    {
        if(!_disableAutoUse && LevelTransitioner.GetInstance().isLoading)
        {
            LevelTransitioner.GetInstance().LevelReady += TeleportToSpawnPoint;
        }
    }

    /// <summary>
    /// Start covers the case with no loading in progress; during loading the LevelReady handler
    /// does the move instead.
    /// </summary>
    void Start()
    {
        if(!LevelTransitioner.GetInstance().isLoading && !_disableUseOnStart)
        {
            TeleportToSpawnPoint();
        }
    }

    void OnDisable()
    {
        if (!_disableAutoUse)
        {
            LevelTransitioner.GetInstance().LevelReady -= TeleportToSpawnPoint;
        }
    }

    public void TeleportToSpawnPoint()
    {
        if(_target != null)
        {
            Vector3 spawnPointPosition = GetCurrentSpawnPoint();
            // With _forceZValue the spawn point's Z is used; otherwise the target keeps its
            // current Z.
            Vector3 spawnWithRightZ = _forceZValue ? spawnPointPosition : new Vector3(spawnPointPosition.x, spawnPointPosition.y, _target.transform.position.z);

            // If target's position is controlled by the physic system, use its feet position to handle the movement
            PhysicsManager physics = _target.GetComponent<PhysicsManager>();
            if(physics != null && physics._rigidBody != null)
            {
                // A target with a PhysicsManager and a rigidbody is moved by setting feetPosition
                // instead of its transform.
                physics.feetPosition = spawnWithRightZ;
            }
            else
            {
                _target.transform.position = spawnWithRightZ;
            }
        }
    }

    /// <summary>
    /// An AGENDA_TARGET entry counts as available without consulting the Agenda, while
    /// GetCurrentSpawnPoint can still skip that entry.
    /// </summary>
    public bool HasSpawnPoint()
    {
        foreach (SpawnPointTypeStruct sptStruct in _types)
        {
            if (sptStruct.type == SpawnPointType.AGENDA_TARGET)
            {
                return true;
            }
            // With no manager registered, non-agenda entries are skipped instead of failing.
            if (GameUtil.SpawnPointsManager == null)
                continue;
            SpawnPoint spawnPoint = GameUtil.SpawnPointsManager.GetBestSpawnPoint(sptStruct.type, sptStruct.spiritType);
            if (spawnPoint != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first usable position in _types order; agenda entries are skipped when the
    /// target has no Agenda or its active entry is empty.
    /// </summary>
    public Vector3 GetCurrentSpawnPoint()
    {
        foreach(SpawnPointTypeStruct sptStruct in _types)
        {
            if (sptStruct.type == SpawnPointType.AGENDA_TARGET)
            {
                Agenda agenda = _target.GetComponentInChildren<Agenda>();
                if (!agenda)
                {
                    continue;
                }

                // Recomputed just before use so the returned position reflects the current active
                // entry.
                agenda.CalculateActiveEntry();

                //If self target or no agenda target, try the next type.
                if (!agenda.activeEntry || agenda.activeEntry.agendaTarget == agenda.selfAgendaTarget)
                {
                    continue;
                }
                return agenda.activeEntry.GetTargetPosition();
            }
            if (GameUtil.SpawnPointsManager == null)
                continue;
            SpawnPoint spawnPoint = GameUtil.SpawnPointsManager.GetBestSpawnPoint(sptStruct.type, sptStruct.spiritType);
            if (spawnPoint != null)
            {
                return spawnPoint.transform.position;
            }
        }
        return _target.transform.position; // no spawn point return initial position
    }
}
