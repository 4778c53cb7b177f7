using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the saved status and timestamp of every knowledge, keyed by knowledge id. Awake registers
/// this instance as GameUtil.KnowledgeManager, which Knowledge.Status, Timestamp and SetStatus read
/// and write, so it must run before any knowledge is queried. Only the dictionary is saved and
/// loaded.
/// </summary>
public class KnowledgeManager : SerializableObject
{
    [System.Serializable]
    public class SavedKnowledge
    {
        public KnowledgeStatus _status;
        public float _timestamp;

        public SavedKnowledge(KnowledgeStatus status, float timestamp)
        {
            _status = status;
            _timestamp = timestamp;
        }
    }
    /// <summary>
    /// Maps an id from older save data to the id now used by the same knowledge asset.
    /// </summary>
    [System.Serializable]
    public struct RepairId
    {
        public int oldId;
        public int newId;
    }

    public Dictionary<int, SavedKnowledge> _knowledges = new Dictionary<int, SavedKnowledge>();
    public List<RepairId> _repairIds = new List<RepairId>();

    public Knowledge[] defaultKnowledges;

    /// <summary>
    /// After loading, entries stored under old ids are moved to their new ids. For example, {oldId
    /// 5, newId 12} moves the entry at 5 to 12, but leaves it at 5 if 12 already exists.
    /// </summary>
    public override void Deserialize(byte[] data)
    {
        _knowledges = DataSerializer.Deserialize<Dictionary<int, SavedKnowledge>>(data);
        
        int repairJobs = 0;
        foreach(RepairId repairId in _repairIds)
        {
            if(_knowledges.ContainsKey(repairId.oldId) && !_knowledges.ContainsKey(repairId.newId))
            {
                _knowledges.Add(repairId.newId, _knowledges[repairId.oldId]);
                _knowledges.Remove(repairId.oldId);
                ++repairJobs;
            }
        }
        Debug.Log(string.Format("Found {0} old Ids and have updated them, out of potential {1} invalidated IDs", repairJobs, _repairIds.Count));
    }

    /// <summary>
    /// Starts from an empty dictionary, then marks each default knowledge discovered through
    /// SetStatus, which writes into this instance and fires events.
    /// </summary>
    public override void NewSerializable()
    {
        _knowledges = new Dictionary<int, SavedKnowledge>();

        foreach (Knowledge knownledge in defaultKnowledges)
            knownledge.SetStatus(KnowledgeStatus.DISCOVERED, true);
    }

    public override byte[] Serialize() 
    {
        return DataSerializer.Serialize<Dictionary<int, SavedKnowledge>>(_knowledges);
    }

    protected override void Awake()
    {
        base.Awake();
        GameUtil.KnowledgeManager = this;
    }

    public void UpdateAllKnowledgeIDs()
    {
    }
}
