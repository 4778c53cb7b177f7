using UnityEngine;
using UnityEngine.EventSystems;

public class BaseMenuSelector : MonoBehaviour
{
    protected GameObject _selectedMenuObject;

    public virtual void SelectMenuAction(GameObject menuObject, bool changeText = true, bool changeImage = true)
    {
        _selectedMenuObject = menuObject;
    }

    protected virtual void Update()
    {
        // Gives the focus back to the last selected menu entry when the event system lost it (e.g. a click on empty space).
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem != null && eventSystem.currentSelectedGameObject == null && _selectedMenuObject != null && _selectedMenuObject.activeInHierarchy)
        {
            eventSystem.SetSelectedGameObject(_selectedMenuObject);
        }
    }
}
