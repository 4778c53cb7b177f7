/*
 * A serializable request to move one knowledge asset to a status. It is applied by calling Apply,
 * for example from ChangeKnowledgeStatus on enable or disable.
 */
using UnityEngine;

[System.Serializable]
public class KnowledgeChange
{
    public KnowledgeStatus _status = KnowledgeStatus.DISCOVERED;
    public Knowledge _target;
    public bool _doNotRegress;
    public bool _doNotFireEvent;
    
    public void Apply()
    {
        if(_target == null)
        {
            Debug.LogError("Change knowledge target has not been assigned. Skipping this knowledge change.");
            return;
        }

        // Compares the enum's underlying integers, so a lower-ranked status never overwrites a
        // higher one.
        if (_doNotRegress && (int)_status < (int)_target.Status)
            return;

        // With _doNotFireEvent set, SetStatus skips only the knowledge-specific event, and
        // KNOWLEDGE_CHANGE still fires on a real change.
        _target.SetStatus(_status, !_doNotFireEvent);
    }
}
