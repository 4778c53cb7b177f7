/*
 * Activates the objects of the toggle group that matches the current locale, or of the
 * _defaultLocal group when no group matches, and deactivates objects listed only in other groups.
 * Objects in no group are left as they are.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class LocaleToggle : MonoBehaviour
{
    [System.Serializable]
    public class LocalToggleDefine
    {
        public string locale;
        public List<GameObject> enableWhileObjects;
    }
    public List<LocalToggleDefine> _toggles = new List<LocalToggleDefine>();
    public string _defaultLocal = "en-US";

    private void OnEnable()
    {
        UpdateToggles();
        // The event handler is attached and detached only in play mode.
        if (Application.isPlaying)
        {
            Localization.LocaleChanged += OnLocaleChanged;
        }
    }

    private void OnDisable()
    {
        if (Application.isPlaying)
        {
            Localization.LocaleChanged -= OnLocaleChanged;
        }
    }

    private void OnLocaleChanged()
    {
        UpdateToggles();
    }

    private void UpdateToggles()
    {
        HashSet<GameObject> enableObjects = new HashSet<GameObject>();
        HashSet<GameObject> disableObjects = new HashSet<GameObject>();
        // Falls back to _defaultLocal; if that matches no group either, every listed object is
        // disabled.
        string preferredLocale = _defaultLocal;
        foreach (LocalToggleDefine localToggle in _toggles)
        {
            if (Localization.CurrentLocale == localToggle.locale)
            {
                preferredLocale = localToggle.locale;
                break;
            }

        }

        foreach (LocalToggleDefine localToggle in _toggles)
        {
            // An object in both the preferred group and another group ends up enabled whatever the
            // group order. E.g. an object listed under fr-FR and en-US, with the current locale
            // de-DE unlisted and the default en-US, is enabled.
            bool isPreferredLocale = localToggle.locale == preferredLocale;
            foreach (GameObject go in localToggle.enableWhileObjects)
            {
                if (isPreferredLocale)
                {
                    if (!enableObjects.Contains(go))
                    {
                        enableObjects.Add(go);
                    }

                    if (disableObjects.Contains(go))
                    {
                        disableObjects.Remove(go);
                    }
                }
                else
                {
                    if (!enableObjects.Contains(go) && !disableObjects.Contains(go))
                    {
                        disableObjects.Add(go);
                    }
                }

            }

        }
        foreach (GameObject go in enableObjects)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in disableObjects)
        {
            go.SetActive(false);
        }
    }
}
