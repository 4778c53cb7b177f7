/*
 * Rebuilds explicit up/down navigation around one Selectable from on-screen positions, so menus
 * whose items appear and disappear still navigate vertically. On enable it subscribes to the
 * OnSelected event of the four control types it knows, then rebuilds once. Each rebuild collects
 * the Selectables under the pause screen that carry no Mask, picks the nearest one above and below
 * by world y, and links them to the target both ways. The neighbours' navigation is overwritten
 * too, with their further neighbours found the same way, so left/right links on all three end up
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ModifyNavigationDynamicallyMenu : MonoBehaviour
{
    /// <summary>
    /// The control whose neighbours are relinked; with no target, OnEnable neither subscribes nor
    /// rebuilds.
    /// </summary>
    public Selectable _selectable;

    /// <summary>
    /// Candidate list, cleared and refilled on every rebuild.
    /// </summary>
    private List<Selectable> _menuSelectables = new List<Selectable>();

    /// <summary>
    /// When the component is reset in the editor, the Selectable on the same object becomes the
    /// default target.
    /// </summary>
    private void Reset()
    {
        _selectable = GetComponent<Selectable>();
    }

    private void OnEnable()
    {
        if ( Application.isPlaying && _selectable )
        {
            if(_selectable is BaseButton)
            {
                (_selectable as BaseButton).OnSelected += UpdateNavigation;
            }
            else if (_selectable is MenuSlider)
            {
                (_selectable as MenuSlider).OnSelected += UpdateNavigation;
            }
            else if (_selectable is BaseToggle)
            {
                (_selectable as BaseToggle).OnSelected += UpdateNavigation;
            }
            else if (_selectable is MenuInputField)
			{
				(_selectable as MenuInputField).OnSelected += UpdateNavigation;
			}
		}

		// Layouts are forced first so the positions read during the rebuild are current.
		Canvas.ForceUpdateCanvases();

        // The rebuild runs whenever a target is set, while the subscription above happens only in
        // play mode.
        if( _selectable )
            UpdateNavigation();	
	}

    private void OnDisable()
    { 
        // Mirrors the subscription in OnEnable, so the rebuild stops following selection while
        // disabled.
        if (_selectable is BaseButton)
        {
            (_selectable as BaseButton).OnSelected -= UpdateNavigation;
        }
        else if (_selectable is MenuSlider)
        {
            (_selectable as MenuSlider).OnSelected -= UpdateNavigation;
        }
        else if (_selectable is BaseToggle)
        {
            (_selectable as BaseToggle).OnSelected -= UpdateNavigation;
        }
        else if (_selectable is MenuInputField)
        {
            (_selectable as MenuInputField).OnSelected -= UpdateNavigation;
        }
    }

    private void UpdateNavigation()
    {
        // This call skips inactive objects, so hidden menu items never become neighbours.
        List<Selectable> selectables = PauseScreen.GetInstance().gameObject.GetComponentsInChildren<Selectable>().ToList();

        _menuSelectables.Clear();

        foreach (Selectable selectable in selectables)
        {   
            // Selectables carrying a Mask are left out as candidates.
            if (selectable.GetComponent<Mask>() != null)
                continue;

            _menuSelectables.Add(selectable);
        }

        Navigation navigation = new Navigation();
        // A new Navigation leaves selectOnLeft and selectOnRight null, so explicit mode removes
        // horizontal links.
        navigation.mode = Navigation.Mode.Explicit;

        Selectable up = FindClosestButton( _selectable, true );;
        Selectable down = FindClosestButton( _selectable, false );

		navigation.selectOnUp = up;
        navigation.selectOnDown = down;

        _selectable.navigation = navigation;

		// The item above now points down to the target and up to its own nearest item above. For
		// example, with items at y 300, 200 and 100 and the target at 200, the result is 300 ↔ 200
		// ↔ 100, and the item at 300 gets whatever lies above it, or null.
		if( up != null )
		{
			Navigation extraNavigation = new Navigation();
			extraNavigation.mode = Navigation.Mode.Explicit;
			extraNavigation.selectOnDown = _selectable;
			extraNavigation.selectOnUp = FindClosestButton(up,true);
			up.navigation = extraNavigation;
		}

		// Mirror of the step above for the item below: it points up to the target and down to its
		// own nearest item below.
		if( down != null )
		{
			Navigation extraNavigation = new Navigation();
			extraNavigation.mode = Navigation.Mode.Explicit;
			extraNavigation.selectOnDown = FindClosestButton(down,false);
			extraNavigation.selectOnUp = _selectable;;
			down.navigation = extraNavigation;
		}
    }
		
    /// <summary>
    /// Returns the enabled, interactable Selectable with the smallest positive y gap in the given
    /// direction, or null when there is none. X is ignored, an equal y never counts, and on ties
    /// the earlier item in the list stays. For example, with the target at y 200 and candidates at
    /// 350, 260 and 200, up gives 260 (gap 60 beats 150) and 200 is skipped (gap 0).
    /// </summary>
    private Selectable FindClosestButton(Selectable selectable, bool upDirection)
    {
        float currentDistance = 0;
        Selectable closestSelectable = null;

        foreach (Selectable otherSelectable in _menuSelectables)
        {
            if (otherSelectable.enabled && otherSelectable.interactable && otherSelectable != selectable )
            {
                if (upDirection)
                {
                    currentDistance = otherSelectable.transform.position.y - selectable.transform.position.y;

                    if ( currentDistance > 0 )
                    {
                        if ( closestSelectable == null )
                        {
                            closestSelectable = otherSelectable;
                        }
                        else if ( currentDistance < closestSelectable.transform.position.y - selectable.transform.position.y)
                        {
                            closestSelectable = otherSelectable;
                        }                        
                    }
                }
                else
                {
                    currentDistance = selectable.transform.position.y - otherSelectable.transform.position.y;

                    if ( currentDistance > 0 )
                    {
                        if ( closestSelectable == null )
                        {
                            closestSelectable = otherSelectable;
                        }
                        else if ( currentDistance < selectable.transform.position.y - closestSelectable.transform.position.y)
                        {
                            closestSelectable = otherSelectable;
                        }                        
                    }
                }
            }
        }

        return closestSelectable;
    }
}
