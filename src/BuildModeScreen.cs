/*
 * Drives a singleton build-mode panel with three display states and keeps a cost panel in sync
 * with whichever UI element the EventSystem has selected. Update polls the selection each frame.
 * Only when the selection changes does it rebuild the cost rows from the selected
 * BuildModeComponentButton's item requirements. ChangeState switches visibility, selection and the
 * fade sequence objects. Graying out clears the selection, which the next Update turns into an
 * empty cost panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildModeScreen : MonoBehaviour
{
    public enum ScreenState
    {
        DISABLED,
        ENABLED,
        GRAYED_OUT
    }

    public GameObject _screen;
    public ScreenState _state;

    [Space(10)]
    [Header("Sequences")]
    public GameObject _fadeIn;
    public GameObject _fadeOut;

    [Space(10)]
    [Header("Internal components")]
    public BaseMenuSelector _selector;
    public GameObject _infoObjectTemplate;
    List<GameObject> _infoObjectsCache = new List<GameObject>();

    GameObject _lastSelectedGameObject;

    static BuildModeScreen _instance;

    /// <summary>
    /// Returns the first instance that ran Awake, or null before any has.
    /// </summary>
    public static BuildModeScreen GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        // A second instance destroys its own GameObject at once, so only the first one is kept as
        // _instance.
        if (_instance != this && _instance != null)
        {
            DestroyImmediate(gameObject);
        }

        if (_instance == null)
        {
            _instance = this;
        }
    }

    private void Update()
    {
        // The object casts make this a plain reference comparison that bypasses Unity's overloaded
        // equality, so the panel is refreshed only when the selected reference actually changes.
        if((object)EventSystem.current.currentSelectedGameObject != (object)_lastSelectedGameObject)
        {
            _lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
            UpdateInfoPanel();
        }
    }
    public void ChangeState(ScreenState state)
    {
        // Re-entering the current state does nothing, so the fade objects are not restarted.
        if (_state == state) return;

        switch (state)
        {
            case ScreenState.DISABLED:
                _screen.SetActive(false);
                break;
            case ScreenState.ENABLED:
                _screen.SetActive(true);
                // Moves focus to the element named by the child SetSelectedElementOnEnable; Update
                // then sees it as a new selection and fills the cost panel.
                EventSystem.current.SetSelectedGameObject(GetComponentInChildren<SetSelectedElementOnEnable>()._element);
                _fadeOut.SetActive(false);
                // The fade-in plays only when returning from GRAYED_OUT, not when coming from
                // DISABLED.
                if (_state == ScreenState.GRAYED_OUT) _fadeIn.SetActive(true);
                break;
            case ScreenState.GRAYED_OUT:
                _screen.SetActive(true);
                // Clearing the selection makes the next Update call UpdateInfoPanel with no
                // button, which hides every cost row.
                EventSystem.current.SetSelectedGameObject(null);
                _fadeIn.SetActive(false);
                _fadeOut.SetActive(true);
                break;
        }

        _state = state;

    }

    /// <summary>
    /// Shows one row per item requirement of the selected button's cost, reusing pooled copies of
    /// the template. With no button or no cost data, all rows are hidden.
    /// </summary>
    void UpdateInfoPanel()
    {
        BuildModeComponentButton button = (_lastSelectedGameObject == null) ? null : _lastSelectedGameObject.GetComponent<BuildModeComponentButton>();
        if(button && button._costData != null)
        {
            // The pool only grows. A cost with 3 requirements and a pool of 1 adds 2 clones under
            // the template's parent, and they are kept for later selections.
            while(button._costData._itemRequirements.Count > _infoObjectsCache.Count)
            {
                _infoObjectsCache.Add(Instantiate(_infoObjectTemplate, _infoObjectTemplate.transform.parent));
            }

            for(int i = 0; i < button._costData._itemRequirements.Count; i++)
            {
                ItemStack itemRequirement = button._costData._itemRequirements[i];
                _infoObjectsCache[i].GetComponentInChildren<Image>().sprite = itemRequirement.Item.sprite;
                TMPro.TMP_Text text = _infoObjectsCache[i].GetComponentInChildren<TMPro.TMP_Text>();
                text.text = itemRequirement.Quantity.ToString();
                // The quantity turns red when the main inventory holds fewer of the item than
                // required.
                text.color = GameUtil.MainInventory.GetItemCount(itemRequirement.Item) >= itemRequirement.Quantity ? Color.white : Color.red;
                _infoObjectsCache[i].SetActive(true);
            }
            // Rows past the current requirement count stay in the pool but are inactive.
            for(int i = (button._costData==null? 0: button._costData._itemRequirements.Count); i < _infoObjectsCache.Count; i++)
            {
                _infoObjectsCache[i].SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < _infoObjectsCache.Count; i++)
            {
                _infoObjectsCache[i].SetActive(false);
            }
        }
    }
}
