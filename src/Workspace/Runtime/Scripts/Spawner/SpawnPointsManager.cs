/*
 * Keeps the list of enabled spawn points and publishes itself as GameUtil.SpawnPointsManager in
 * Awake. While a lookup holds the lock, adds and removes go into side lists instead of
 * _spawnPoints. The queued changes are applied when the count drops back to zero, so the list does
 * not change during a lookup. GetBestSpawnPoint returns the match with the lowest priority value,
 * or null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPointsManager : MonoBehaviour
{
    private List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();
    private List<SpawnPoint> _spawnPointsToAdd = new List<SpawnPoint>();
    private List<SpawnPoint> _spawnPointsToRemove = new List<SpawnPoint>();

    /// <summary>
    /// The number of Lock calls not yet matched by Unlock; while it is above zero, adds and removes
    /// are queued.
    /// </summary>
    private int _pendingOperationsCounter = 0;

    void Awake()
    {
        GameUtil.SpawnPointsManager = this;

    }
    public void AddSpawnPoint(SpawnPoint sp)
    {
        if (_pendingOperationsCounter == 0)
            _spawnPoints.Add(sp);
        else
            _spawnPointsToAdd.Add(sp);
    }

    public void RemoveSpawnPoint(SpawnPoint sp)
    {
        if (_pendingOperationsCounter == 0)
            _spawnPoints.Remove(sp);
        else
            _spawnPointsToRemove.Add(sp);
    }

    public SpawnPoint GetBestSpawnPoint(SpawnPointType type, SpiritType spiritType = SpiritType.NONE)
    {
        Lock();

        SpawnPoint returnedSP = null;
        // Both fields must match exactly, so the default spirit type of NONE only finds points set
        // to NONE.
        List<SpawnPoint> validSpawnPt = _spawnPoints.FindAll(sp => { return sp._type.type == type && sp._type.spiritType == spiritType; });
        if(validSpawnPt.Count > 0)
        {
            // List.Sort uses SpawnPoint.CompareTo, so the first entry has the lowest _priority;
            // the order among equal priorities is not guaranteed.
            validSpawnPt.Sort();
            returnedSP = validSpawnPt[0];
        }

        Unlock();

        return returnedSP;
    }

    private void Lock()
    {
        _pendingOperationsCounter++;
    }

    private void Unlock()
    {
        _pendingOperationsCounter--;
        if (_pendingOperationsCounter <= 0)
        {
            // Removals are applied before additions, so a point queued for both during one lock
            // ends up in the list.
            for (int i = 0; i < _spawnPointsToRemove.Count; i++)
            {
                _spawnPoints.Remove(_spawnPointsToRemove[i]);
            }
            for (int i = 0; i < _spawnPointsToAdd.Count; i++)
            {
                _spawnPoints.Add(_spawnPointsToAdd[i]);
            }
            _spawnPointsToRemove.Clear();
            _spawnPointsToAdd.Clear();
            // Resetting to zero keeps the counter from staying negative.
            _pendingOperationsCounter = 0;
        }
    }
}
