/*
 * Text that translates itself lazily. ToString caches the translation of its key, or the authored
 * value when there is no translation or no locale is loaded, and refreshes after any locale
 * change. Setting the key or value clears the cache, and every read is recorded with Localization.
 */
using System;
using UnityEngine;

// A text of the game: its translation key and the authored text, shown translated in the current locale when the key has a translation.
[Serializable]
public class LocalizedString
{
    [SerializeField]
    private string _translationKey = "";
    [SerializeField]
    private string _value = "";
    [NonSerialized]
    private string _cachedText;
    [NonSerialized]
    private int _cachedGeneration;

    /// <summary>
    /// Incremented by every locale change. A cache built under an older generation counts as stale,
    /// so no instance needs to be told about the change.
    /// </summary>
    private static int s_localeGeneration = 1;

    static LocalizedString()
    {
        Localization.LocaleChanged += () => s_localeGeneration++;
    }

    public LocalizedString()
    {
    }

    public LocalizedString(string value)
    {
        _value = value ?? "";
    }

    public string TranslationKey
    {
        get
        {
            return _translationKey;
        }
        set
        {
            _translationKey = value ?? "";
            _cachedText = null;
        }
    }

    public string Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value ?? "";
            _cachedText = null;
        }
    }

    public void ChangeKey(string key)
    {
        _translationKey = key ?? "";
        Update();
    }

    public void Update()
    {
        string translation = Localization.LocaleLoaded ? Localization.Translate(_translationKey) : null;
        // A null translation, or no loaded locale, falls back to the authored value.
        _cachedText = translation ?? _value;
        _cachedGeneration = s_localeGeneration;
    }

    public override string ToString()
    {
        Localization.Record(this);
        if (_cachedText == null || _cachedGeneration != s_localeGeneration)
        {
            Update();
        }
        return _cachedText;
    }

    public static implicit operator string(LocalizedString localizedString)
    {
        // A null LocalizedString converts to null.
        return localizedString?.ToString();
    }

    public static implicit operator LocalizedString(string value)
    {
        return new LocalizedString(value);
    }
}
