/*
 * Internal enums with fixed integer values for language-country codes, start flags and start
 * results; the file holds no logic or state.
 */
namespace Uplay
{
    /// <summary>
    /// Values run 0 to 21 with no gaps, and esMX is last at 21 rather than beside esES at 5, so
    /// sorting by value does not group languages.
    /// </summary>
    internal enum UPLAY_LanguageCountryCode
    {
        UPLAY_LanguageCountryCode_csCZ = 0,
        UPLAY_LanguageCountryCode_daDK = 1,
        UPLAY_LanguageCountryCode_deDE = 2,
        UPLAY_LanguageCountryCode_enCA = 3,
        UPLAY_LanguageCountryCode_enUS = 4,
        UPLAY_LanguageCountryCode_esES = 5,
        UPLAY_LanguageCountryCode_fiFI = 6,
        UPLAY_LanguageCountryCode_frFR = 7,
        UPLAY_LanguageCountryCode_huHU = 8,
        UPLAY_LanguageCountryCode_itIT = 9,
        UPLAY_LanguageCountryCode_jaJP = 10,
        UPLAY_LanguageCountryCode_koKO = 11,
        UPLAY_LanguageCountryCode_nbNO = 12,
        UPLAY_LanguageCountryCode_nlNL = 13,
        UPLAY_LanguageCountryCode_plPL = 14,
        UPLAY_LanguageCountryCode_ptBR = 15,
        UPLAY_LanguageCountryCode_ptPT = 16,
        UPLAY_LanguageCountryCode_ruRU = 17,
        UPLAY_LanguageCountryCode_svSE = 18,
        UPLAY_LanguageCountryCode_zhCN = 19,
        UPLAY_LanguageCountryCode_zhTW = 20,
        UPLAY_LanguageCountryCode_esMX = 21,
    }

    /// <summary>
    /// None is the only member, so 0 is the only named flag value.
    /// </summary>
    internal enum UPLAY_StartFlags
    {
        UPLAY_StartFlags_None = 0,
    }

    /// <summary>
    /// Only Ok is 0, and every other outcome has its own nonzero value.
    /// </summary>
    internal enum UPLAY_StartResult
    {
        UPLAY_StartResult_Ok = 0,
        UPLAY_StartResult_Failed = 1,
        UPLAY_StartResult_ExitProcessRequired = 2,
        UPLAY_StartResult_InstallationError = 3,
        UPLAY_StartResult_DesktopInteractionRequired = 4,
    }
}
