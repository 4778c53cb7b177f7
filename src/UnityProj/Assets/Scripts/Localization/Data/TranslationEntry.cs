// One translated text of a translation file.
public class TranslationEntry
{
    public long keyID;
    public string keyName;
    public uint version;
    public string textContent = "";
    public Localization.TranslationStatus keyStatus = Localization.TranslationStatus.Placeholder;
}
