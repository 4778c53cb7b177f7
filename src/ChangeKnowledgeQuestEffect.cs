/*
 * Applies the configured knowledge change when the effect fires, and does nothing if none is
 * assigned.
 */
using UnityEngine;


public class ChangeKnowledgeQuestEffect : ActiveQuestEffect
{
    public KnowledgeChange _knowledgeChange;

    public override void ApplyEffect()
    {
        if (_knowledgeChange != null)
        {
            _knowledgeChange.Apply();
        }
    }
}
