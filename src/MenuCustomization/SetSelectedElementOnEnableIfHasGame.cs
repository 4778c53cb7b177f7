using UnityEngine;

// Sets a gameobject to selected under certain conditions only
public class SetSelectedElementOnEnableIfHasGame : SetSelectedElementOnEnable
{
    public GameObject _elementIfGame;

    /// <summary>
    /// Returns the current element that should be selected after the menu with this script activates,
    /// based on the current state of the game.
    /// </summary>
    public override GameObject elementToSelect
    {
        get
        {
            // Uses _elementIfGame only when save slot 0 exists and holds a non-empty game;
            // otherwise falls back to the base element.
            if (SaveManager.GetInstance().GetUserInfoData.SaveGameExist(0) && !SaveManager.GetInstance().GetSaveGame(0).IsEmpty())
            {
                return _elementIfGame;
            }
            else
            {
                return _element;
            }
        }
    }

}
