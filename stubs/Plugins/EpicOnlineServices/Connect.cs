// Stand-in for the Epic Online Services SDK (Epic.OnlineServices.Connect): never connected; calls do nothing.
namespace Epic.OnlineServices.Connect
{
    public class Credentials
    {
        public string Token { get; set; }
        public ExternalCredentialType Type { get; set; }
    }

    public class UserLoginInfo
    {
    }

    public class LoginOptions
    {
        public Credentials Credentials { get; set; }
        public UserLoginInfo UserLoginInfo { get; set; }
    }

    public class CreateUserOptions
    {
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public class AddNotifyLoginStatusChangedOptions
    {
    }

    public class AddNotifyAuthExpirationOptions
    {
    }

    public class LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
        public ContinuanceToken ContinuanceToken { get; set; }
    }

    public class CreateUserCallbackInfo
    {
        public Result ResultCode { get; set; }
        public ProductUserId LocalUserId { get; set; }
    }

    public class LoginStatusChangedCallbackInfo
    {
        public LoginStatus CurrentStatus { get; set; }
    }

    public class AuthExpirationCallbackInfo
    {
    }

    public delegate void OnLoginCallback(LoginCallbackInfo data);

    public delegate void OnCreateUserCallback(CreateUserCallbackInfo data);

    public delegate void OnLoginStatusChangedCallback(LoginStatusChangedCallbackInfo data);

    public delegate void OnAuthExpirationCallback(AuthExpirationCallbackInfo data);

    public sealed class ConnectInterface
    {
        internal ConnectInterface()
        {
        }

        /// <summary>
        /// Never calls completionDelegate, unlike EOS and unlike the Auth stub's Login, so a caller
        /// waiting on it never hears back.
        /// </summary>
        public void Login(LoginOptions options, object clientData, OnLoginCallback completionDelegate)
        {
        }

        public void CreateUser(CreateUserOptions options, object clientData, OnCreateUserCallback completionDelegate)
        {
        }

        /// <summary>
        /// Returns 0, the EOS invalid notification id; neither kind of notification ever fires
        /// here.
        /// </summary>
        public ulong AddNotifyLoginStatusChanged(AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notification) => 0;

        public void RemoveNotifyLoginStatusChanged(ulong inId)
        {
        }

        public ulong AddNotifyAuthExpiration(AddNotifyAuthExpirationOptions options, object clientData, OnAuthExpirationCallback notification) => 0;

        public void RemoveNotifyAuthExpiration(ulong inId)
        {
        }
    }
}
