/*
 * On enable, initializes localization if needed and loads _locale when it is not the loaded one;
 * _force repeats both steps regardless.
 */
using I2.Loc;
using UnityEngine;
using Sirenix.OdinInspector;

public class LoadLocalization : MonoBehaviour
{
    [Tooltip("If true, will load localization even if it's already loaded")]
    public bool _force;
    public string _locale;

    private void OnEnable()
    {
        if (_force || !Localization.Initialized)
        {
            Localization.Initialize();
        }

        if (_force || !Localization.LocaleLoaded || Localization.CurrentLocale != _locale)
        {
            if (!Localization.AvailableLocales.Contains(_locale))
            {
                // The error is logged, but LoadLocale is still called with the unknown name.
                Debug.LogError("Invalid locale! Could not load locale " + _locale + "!", gameObject);
            }
            Localization.LoadLocale(_locale);
        }
    }
}
