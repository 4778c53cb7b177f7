// Stand-in for the Epic Online Services SDK (Epic.OnlineServices.Stats): stats are sent nowhere.
namespace Epic.OnlineServices.Stats
{
    public class IngestData
    {
        public string StatName { get; set; }
        public int IngestAmount { get; set; }
    }

    public class IngestStatOptions
    {
        public ProductUserId UserId { get; set; }
        public IngestData[] Stats { get; set; }
    }

    public class IngestStatCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public delegate void OnIngestStatCompleteCallback(IngestStatCompleteCallbackInfo data);

    public sealed class StatsInterface
    {
        internal StatsInterface()
        {
        }

        /// <summary>
        /// Never calls completionDelegate, unlike the SDK, which calls it once ingestion completes.
        /// </summary>
        public void IngestStat(IngestStatOptions options, object clientData, OnIngestStatCompleteCallback completionDelegate)
        {
        }
    }
}
