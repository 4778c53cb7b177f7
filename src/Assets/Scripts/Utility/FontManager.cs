using System;
using UnityEngine;

// Tells the texts that set their font by language to update it when the locale changes.
public class FontManager : MonoBehaviour
{
    public ActionDelegate<Action> FontUpdated = new ActionDelegate<Action>();

    private void Awake()
    {
        GameUtil.FontManager = this;
        Localization.LocaleChanged += OnLocaleChanged;
    }

    private void OnDestroy()
    {
        Localization.LocaleChanged -= OnLocaleChanged;
        if (GameUtil.FontManager == this)
        {
            GameUtil.FontManager = null;
        }
    }

    private void OnLocaleChanged()
    {
        ActionDelegateOverride.Invoke(FontUpdated);
    }
}
