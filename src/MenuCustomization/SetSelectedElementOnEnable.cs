using UnityEngine;
using UnityEngine.EventSystems;

// Sets a gameobject to selected in an event system when OnEnable is triggered
public class SetSelectedElementOnEnable : MonoBehaviour
{
    public GameObject _element;
    private bool _hasStarted = false;
    // When the menu with this script is enabled, set the selected element, otherwise use invoke because activation is not done yet
    void Start()
    {
        if (EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(elementToSelect);
        }
        else
        {
            // EventSystem.current may not exist yet; retry through OnEnable shortly after, which
            // acts only once _hasStarted is set below.
            Invoke("OnEnable", 0.0001f);
        }

        _hasStarted = true;
    }

    // When the menu with this script is enabled, set the selected element
    void OnEnable()
    {
        // The first OnEnable runs before Start, so it is skipped here and Start makes the initial
        // selection.
        if (_hasStarted)
        {
            if (EventSystem.current)
            {
                // Clearing first makes the event system select again even when the same element
                // was already selected.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(elementToSelect);
            }
            else
            {
                Invoke("OnEnable", 0.0001f);
            }
        }
    }

    void OnDisable()
    {
        // Cancels a pending retry so nothing gets selected while disabled.
        CancelInvoke();
    }

    /// <summary>
    /// Change the gameobject that is selected when this script enabled.
    /// </summary>
    public void ChangeGameObjectToSelect(GameObject newElement)
    {
        _element = newElement;
    }

    /// <summary>
    /// Returns the current element that should be selected after the menu with this script activates.
    /// May return different element under specific conditions.
    /// </summary>
    public virtual GameObject elementToSelect
    {
        get
        {
            return _element;
        }
    }

}
