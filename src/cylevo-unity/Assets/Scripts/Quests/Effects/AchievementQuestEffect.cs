/// <summary>
/// Pushes the quest's achievement progress to the platform stat unless _statType is NONE. On
/// completion it also grants _id to the platform and the stats recorder unless _id is NONE.
/// </summary>
public class AchievementQuestEffect : BaseQuestEffect 
{
    [UnityEngine.Tooltip("Leave to NONE to only update stat")]
    public AchievementId _id;
    public GameStatType _statType;

    public void UpdateAchievement(BaseQuest quest, bool isComplete)
    {
        if (_statType != GameStatType.NONE)
        {
            PlatformManager.Instance.UpdatePlatformStat(_statType, quest.GetAchievementProgress());
        }

        if (isComplete && _id != AchievementId.NONE)
        {
            PlatformManager.Instance.AddAchievement(_id.ToString());
            GameUtil.GameStatsRecorder.AddAchievement(_id);
        }
    }
}
