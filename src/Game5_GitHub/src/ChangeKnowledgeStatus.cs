using UnityEngine;

/// <summary>
/// A simple class to trigger the activation and deactivation of a knowledge change.
/// </summary>
public class ChangeKnowledgeStatus : MonoBehaviour
{
    /// <summary>
    /// Selects which Unity callback applies the change. OnDisable also runs when the object is
    /// destroyed, so ONDISABLE applies then too.
    /// </summary>
    public enum Condition
    {
        ONENABLE,
        ONDISABLE
    }

    public Condition _condition;
    public KnowledgeChange knowledgeChange;

    /// <summary>
    /// Runs on every enable, so toggling the object applies the change again each time.
    /// </summary>
    private void OnEnable()
    {
        if (_condition == Condition.ONENABLE)
            knowledgeChange.Apply();
    }

    private void OnDisable()
    {
        if (_condition == Condition.ONDISABLE)
            knowledgeChange.Apply();
    }
}
