// Stand-in for the Epic Online Services SDK (Epic.OnlineServices.Achievements): no achievements to query or unlock.
using System;

namespace Epic.OnlineServices.Achievements
{
    public class PlayerAchievement
    {
        public string AchievementId { get; set; }
        public double Progress { get; set; }
        public DateTimeOffset? UnlockTime { get; set; }
    }

    public class UnlockAchievementsOptions
    {
        public ProductUserId UserId { get; set; }
        public string[] AchievementIds { get; set; }
    }

    public class QueryPlayerAchievementsOptions
    {
        public ProductUserId UserId { get; set; }
    }

    public class GetPlayerAchievementCountOptions
    {
        public ProductUserId UserId { get; set; }
    }

    public class CopyPlayerAchievementByIndexOptions
    {
        public ProductUserId UserId { get; set; }
        public uint AchievementIndex { get; set; }
    }

    public class OnUnlockAchievementsCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public class OnQueryPlayerAchievementsCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public delegate void OnUnlockAchievementsCompleteCallback(OnUnlockAchievementsCompleteCallbackInfo data);

    public delegate void OnQueryPlayerAchievementsCompleteCallback(OnQueryPlayerAchievementsCompleteCallbackInfo data);

    public sealed class AchievementsInterface
    {
        internal AchievementsInterface()
        {
        }

        /// <summary>
        /// Never calls completionDelegate here, while EOS calls it once the unlock completes.
        /// </summary>
        public void UnlockAchievements(UnlockAchievementsOptions options, object clientData, OnUnlockAchievementsCompleteCallback completionDelegate)
        {
        }

        /// <summary>
        /// No callback here either, unlike EOS.
        /// </summary>
        public void QueryPlayerAchievements(QueryPlayerAchievementsOptions options, object clientData, OnQueryPlayerAchievementsCompleteCallback completionDelegate)
        {
        }

        public uint GetPlayerAchievementCount(GetPlayerAchievementCountOptions options) => 0;

        public Result CopyPlayerAchievementByIndex(CopyPlayerAchievementByIndexOptions options, out PlayerAchievement outAchievement)
        {
            outAchievement = null;
            // Always NotConfigured with a null achievement; EOS copies the cached achievement at a
            // valid index.
            return Result.NotConfigured;
        }
    }
}
