/*
 * Keeps the listed objects active only while the current locale string equals _locale, and
 * refreshes them on enable and on every LocaleChanged event until the component is disabled.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class EnableIfLocale : MonoBehaviour
{
    public string _locale;
    public List<GameObject> _enableWhileObjects;

    private void OnEnable()
    {
        UpdateToggles();
        Localization.LocaleChanged += OnLocaleChanged;
    }

    private void OnDisable()
    {
        Localization.LocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged()
    {
        UpdateToggles();
    }

    private void UpdateToggles()
    {
        foreach (GameObject go in _enableWhileObjects)
        {
            go.SetActive(Localization.CurrentLocale == _locale);
            
        }
    }
}
