using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Conditional for providing alternate QuestGraphs based on flag
/// </summary>
[System.Serializable]
public struct ConditionalQuestGraphs
{
    public GameFlag flag;
    public List<QuestGraph> questGraphs;
}
