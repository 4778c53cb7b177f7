// Stand-in for the Epic Online Services SDK (Epic.OnlineServices.Auth): never signed in; a login answers that no user
// signed in, other calls do nothing.
namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType
    {
        PersistentAuth,
        AccountPortal
    }

    [System.Flags]
    public enum AuthScopeFlags
    {
        BasicProfile = 1,
        Presence = 2
    }

    public class Credentials
    {
        public LoginCredentialType Type { get; set; }
        public string Id { get; set; }
        public string Token { get; set; }
    }

    public class LoginOptions
    {
        public Credentials Credentials { get; set; }
        public AuthScopeFlags ScopeFlags { get; set; }
    }

    public class LogoutOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public class CopyUserAuthTokenOptions
    {
    }

    public class DeletePersistentAuthOptions
    {
        public string RefreshToken { get; set; }
    }

    public class AddNotifyLoginStatusChangedOptions
    {
    }

    public class Token
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    public class LoginCallbackInfo
    {
        public Result ResultCode { get; set; }
        public EpicAccountId LocalUserId { get; set; }
    }

    public class LogoutCallbackInfo
    {
    }

    public class DeletePersistentAuthCallbackInfo
    {
    }

    public class LoginStatusChangedCallbackInfo
    {
        public LoginStatus CurrentStatus { get; set; }
    }

    public delegate void OnLoginCallback(LoginCallbackInfo data);

    public delegate void OnLogoutCallback(LogoutCallbackInfo data);

    public delegate void OnDeletePersistentAuthCallback(DeletePersistentAuthCallbackInfo data);

    public delegate void OnLoginStatusChangedCallback(LoginStatusChangedCallbackInfo data);

    public sealed class AuthInterface
    {
        internal AuthInterface()
        {
        }

        public void Login(LoginOptions options, object clientData, OnLoginCallback completionDelegate)
        {
            // Calls back at once, inside Login, with NotConfigured and no user. EOS calls back
            // later, from a platform tick.
            completionDelegate(new LoginCallbackInfo { ResultCode = Result.NotConfigured });
        }

        /// <summary>
        /// Logout and DeletePersistentAuth never call their delegates here, unlike EOS.
        /// </summary>
        public void Logout(LogoutOptions options, object clientData, OnLogoutCallback completionDelegate)
        {
        }

        public void DeletePersistentAuth(DeletePersistentAuthOptions options, object clientData, OnDeletePersistentAuthCallback completionDelegate)
        {
        }

        public Result CopyUserAuthToken(CopyUserAuthTokenOptions options, EpicAccountId localUserId, out Token outUserAuthToken)
        {
            outUserAuthToken = null;
            return Result.NotConfigured;
        }

        /// <summary>
        /// Returns 0, the EOS invalid notification id, and never notifies.
        /// </summary>
        public ulong AddNotifyLoginStatusChanged(AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notification) => 0;

        public void RemoveNotifyLoginStatusChanged(ulong inId)
        {
        }
    }
}
