// Stand-in for the Epic Online Services SDK (Epic.OnlineServices.Platform): the SDK initializes and creates its
// platform, whose services answer as when no user is signed in.
using Epic.OnlineServices.Achievements;
using Epic.OnlineServices.Auth;
using Epic.OnlineServices.Connect;
using Epic.OnlineServices.Presence;
using Epic.OnlineServices.Stats;

namespace Epic.OnlineServices.Platform
{
    /// <summary>
    /// Never null here, unlike the SDK, whose Create gives null when the platform can't be created.
    /// </summary>
    public class InitializeOptions
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }

    public class ClientCredentials
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class Options
    {
        public ClientCredentials ClientCredentials { get; set; }
        public string DeploymentId { get; set; }
        public ulong Flags { get; set; }
        public bool IsServer { get; set; }
        public string ProductId { get; set; }
        public string SandboxId { get; set; }
        public uint TickBudgetInMilliseconds { get; set; }
    }

    public sealed class PlatformInterface
    {
        PlatformInterface()
        {
        }

        public static Result Initialize(InitializeOptions options) => Result.Success;

        public static PlatformInterface Create(Options options) => new PlatformInterface();

        public static Result Shutdown() => Result.Success;

        public Result CheckForLauncherAndRestart() => Result.NotConfigured;

        public AchievementsInterface GetAchievementsInterface() => new AchievementsInterface();

        public AuthInterface GetAuthInterface() => new AuthInterface();

        public ConnectInterface GetConnectInterface() => new ConnectInterface();

        public PresenceInterface GetPresenceInterface() => new PresenceInterface();

        public StatsInterface GetStatsInterface() => new StatsInterface();

        /// <summary>
        /// Does nothing, so no callbacks ever run; in the SDK, Tick is where pending callbacks are
        /// run.
        /// </summary>
        public void Tick()
        {
        }

        public void Release()
        {
        }
    }
}
