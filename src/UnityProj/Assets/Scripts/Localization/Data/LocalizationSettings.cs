using System.IO;
using UnityEngine;

// Settings of the localization: the folder of the locales (relative to the streaming assets unless rooted), the default and master locales.
public class LocalizationSettings : ScriptableObject
{
    public const string ResourcePath = "LocalizationSettings";

    public string _localizationRoot = "Localization";
    public string _defaultLocale = "en";
    public string _masterLocale = "";

    public string LocalizationRoot => string.IsNullOrEmpty(_localizationRoot) || Path.IsPathRooted(_localizationRoot) ? _localizationRoot : Path.Combine(Application.streamingAssetsPath, _localizationRoot);

    public string DefaultLocale => _defaultLocale;

    public string MasterLocale => _masterLocale;

    public bool HasMasterLocale => !string.IsNullOrEmpty(_masterLocale);

    public static LocalizationSettings Load()
    {
        LocalizationSettings[] found = Resources.LoadAll<LocalizationSettings>(ResourcePath);
        return found.Length > 0 ? found[0] : CreateInstance<LocalizationSettings>();
    }
}
