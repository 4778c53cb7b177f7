using UnityEngine;

/// <summary>
/// Base class for all knowledge.
/// </summary>
public abstract class Knowledge : ScriptableObject
{
    #region Properties
    /// <summary>
    /// Get the status of the knowledge (undiscovered, discovered, denied).
    /// </summary>
    public KnowledgeStatus Status
    {
        // Debug flags override saved state, so with them set this can report DISCOVERED while the
        // dictionary says otherwise. SetStatus ignores these flags.
        get
        {
            if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_UNLOCK_ALL_KNOWLEDGE)) return KnowledgeStatus.DISCOVERED;
            if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_UNLOCK_ALL_BUILDINGS) && this is BoatBuildingData) return KnowledgeStatus.DISCOVERED;

            // A missing id reads as UNDISCOVERED.
            if (!GameUtil.KnowledgeManager._knowledges.ContainsKey(id))
                return KnowledgeStatus.UNDISCOVERED;
                

            return GameUtil.KnowledgeManager._knowledges[id]._status;
        }
    }

    /// <summary>
    /// Get the game timestamp of when knowledge was discovred.
    /// </summary>
    public float Timestamp
    {
        get
        {
            // -1 marks knowledge with no saved entry. KnowledgeComparer treats any negative
            // timestamp as undiscovered.
            if (!GameUtil.KnowledgeManager._knowledges.ContainsKey(id))
                return -1;

            return GameUtil.KnowledgeManager._knowledges[id]._timestamp;
        }
    }
    #endregion
    #region Public functions
    /// <summary>
    /// Set the status of a given knowledge.
    /// </summary>
    public void SetStatus(KnowledgeStatus status, bool fireEvent = true)
    {
        //Knowledge currently not in the dictionary.
        if (!GameUtil.KnowledgeManager._knowledges.ContainsKey(id))
        {
            // On a first entry the specific event fires whatever the new status is, even
            // UNDISCOVERED.
            if (fireEvent)
                FireSpecificGameEvent();

            // Checked again because FireSpecificGameEvent runs first and may add this id.
            // Dictionary.Add throws on a duplicate key.
            if (!GameUtil.KnowledgeManager._knowledges.ContainsKey(id))
                GameUtil.KnowledgeManager._knowledges.Add(id, new KnowledgeManager.SavedKnowledge(status, GameUtil.GetCurrentTime(TimeMode.GAME_TIME)));

            // KNOWLEDGE_CHANGE always fires for a new entry. fireEvent only suppresses the
            // specific event.
            GameUtil.EventManager.FireEvent(GameEventType.KNOWLEDGE_CHANGE, new KnowledgeChangeEventParams(id, status));
            return;
        }

        //Knowledge in the dictionary.
        //If knowledge was previously undiscovered and is now discovered, fire specific event
        if (GameUtil.KnowledgeManager._knowledges[id]._status == KnowledgeStatus.UNDISCOVERED && status != KnowledgeStatus.UNDISCOVERED)
        {
            // Only a move out of UNDISCOVERED fires the specific event, so a later move between
            // DISCOVERED and DENIED does not.
            if (fireEvent)
                FireSpecificGameEvent();
        }

        bool changed = !(GameUtil.KnowledgeManager._knowledges[id]._status == status);
        
        // The timestamp is refreshed even when the status is unchanged, which moves this knowledge
        // in timestamp order.
        GameUtil.KnowledgeManager._knowledges[id] = new KnowledgeManager.SavedKnowledge(status, GameUtil.GetCurrentTime(TimeMode.GAME_TIME));

        //current status change to the same as incoming, dont fire, else, do fire
        if (changed)
            GameUtil.EventManager.FireEvent(GameEventType.KNOWLEDGE_CHANGE, new KnowledgeChangeEventParams(id, status));
    }
    #endregion

    /// <summary>
    /// Updates the id of this knowledge file.
    /// </summary>
    public void UpdateId()
    {
    }
    #region Protected variables
    /// <summary>
    /// -1 means no id has been assigned. Entries are keyed by this value, so two assets sharing an
    /// id share one saved state.
    /// </summary>
    public int id = -1;
    #endregion

    #region Protected functions
    protected abstract void FireSpecificGameEvent();
    #endregion

    public int GetNewID()
    {
        return 0;
    }

    private bool ValidateId(int value, ref string errorMessage)
    {
        return true;
    }
}
