/*
 * Asset listing quests whose completion is counted. AddAllQuestsFromSpiritGraphsToList merges in
 * each graph's tracked quests. The count methods read only spiritQuestsToCheckProgress, so the
 * totals include merged quests only after that call.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/TrackQuestProgressData")]
public class TrackQuestProgressData : ScriptableObject
{
    // Can be inspector created or programmatic setup.
    public List<BaseQuest> spiritQuestsToCheckProgress = new List<BaseQuest>();
    public List<QuestGraph> spiritQuestGraphs = new List<QuestGraph>();
    
    public List<BaseQuest> uncompletedQuest = new List<BaseQuest>();

    public void AddAllQuestsFromSpiritGraphsToList()
    {
        foreach(QuestGraph graph in spiritQuestGraphs)
        {
            foreach(BaseQuest quest in graph._nodesToTrackForQuestCompletion)
            {
                BaseQuest q = quest;
                if(q != null)
                {
                    // Both branches add a non-null quest only when it is not already listed, so
                    // repeated merges and quests shared across graphs never produce duplicates.
                    // For example, [q1] merged with graphs tracking q1, q2 and q2, q3 gives [q1,
                    // q2, q3].
                    if(spiritQuestsToCheckProgress.Count > 0)
                    {
                        if(spiritQuestsToCheckProgress.FindIndex(p=> p == q ) < 0)
                        {
                            spiritQuestsToCheckProgress.Add(q);
                        }
                    }
                    else
                    {
                        spiritQuestsToCheckProgress.Add(q);
                    }

                }
                
            }
        }
    }

    public void SetNumberUncompletedQuests()
    {
    }

    public int GetNumberCompletedQuests()
    {
        return spiritQuestsToCheckProgress.FindAll(p=> p.questStatus == QuestStatus.COMPLETE).Count;
    }

    public int GetTotalNumberQuests()
    {
        return spiritQuestsToCheckProgress.Count;
    }
}
