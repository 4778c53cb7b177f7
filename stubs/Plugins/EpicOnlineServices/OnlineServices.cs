// Stand-in for the Epic Online Services SDK (Epic.OnlineServices): result codes, statuses and ids. The SDK is not
// there: no platform is ever created, so no id is ever handed out.
namespace Epic.OnlineServices
{
    public enum Result
    {
        Success,
        NotConfigured,
        AlreadyConfigured,
        InvalidUser
    }

    public enum LoginStatus
    {
        NotLoggedIn,
        UsingLocalProfile,
        LoggedIn
    }

    public enum ExternalCredentialType
    {
        Epic
    }

    public sealed class EpicAccountId
    {
        EpicAccountId()
        {
        }
    }

    public sealed class ProductUserId
    {
        ProductUserId()
        {
        }

        /// <summary>
        /// Always false here, unlike the SDK for a valid id.
        /// </summary>
        public bool IsValid() => false;
    }

    public sealed class ContinuanceToken
    {
        ContinuanceToken()
        {
        }
    }
}
