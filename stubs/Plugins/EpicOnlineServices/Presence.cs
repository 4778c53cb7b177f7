// Stand-in for the Epic Online Services SDK (Epic.OnlineServices.Presence): presence is kept nowhere.
namespace Epic.OnlineServices.Presence
{
    public class DataRecord
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class PresenceModificationSetDataOptions
    {
        public DataRecord[] Records { get; set; }
    }

    public class CreatePresenceModificationOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public class SetPresenceOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public PresenceModification PresenceModificationHandle { get; set; }
    }

    public class SetPresenceCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public delegate void SetPresenceCompleteCallback(SetPresenceCallbackInfo data);

    public sealed class PresenceModification
    {
        PresenceModification()
        {
        }

        public Result SetData(PresenceModificationSetDataOptions options) => Result.NotConfigured;

        public void Release()
        {
        }
    }

    public sealed class PresenceInterface
    {
        internal PresenceInterface()
        {
        }

        /// <summary>
        /// Always fails and gives a null handle, where the SDK gives a new handle for valid
        /// options.
        /// </summary>
        public Result CreatePresenceModification(CreatePresenceModificationOptions options, out PresenceModification outPresenceModificationHandle)
        {
            outPresenceModificationHandle = null;
            return Result.NotConfigured;
        }

        /// <summary>
        /// Never calls completionDelegate, unlike the SDK, which calls it once the request
        /// finishes.
        /// </summary>
        public void SetPresence(SetPresenceOptions options, object clientData, SetPresenceCompleteCallback completionDelegate)
        {
        }
    }
}
