/*
 * Activating this menu action sets a game flag for the new-game intro.
 */
using UnityEngine;

public class StartIntroMenuAction : BaseMenuAction
{
    public override void Activate()
    {
        GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_NEW_GAME_INTRO, true);
    }
}
