// Stand-in for the Ubisoft Uplay PC SDK (Uplay): answers as when the Uplay client is not running; UPLAY_Start fails.
namespace Uplay
{
    public enum EResult
    {
        UPLAY_OK = 0,
        UPLAY_FAILED = 1
    }

    public static class NativeMethods
    {
        public static EResult UPLAY_Start(uint applicationId, uint flags) => EResult.UPLAY_FAILED;

        public static void UPLAY_Quit()
        {
        }

        public static void UPLAY_Update()
        {
        }
    }
}
