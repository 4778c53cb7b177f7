/*
 * Loads the locale named by _language, "en-us" by default, when the object starts.
 */
using UnityEngine;

public class ChangeLanguageOnStart : MonoBehaviour
{
    public string _language = "en-us";

    private void Start()
    {
        Localization.LoadLocale(_language);
    }
}
