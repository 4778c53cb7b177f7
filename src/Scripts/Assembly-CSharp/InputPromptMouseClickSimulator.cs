/*
 * Lets mouse clicks on an on-screen prompt act as pressing that prompt's input. While focusPiece
 * is focused, a left click raycasts for an InputPromptUI and sends its input to the active
 * controller as a one-command block.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InputPromptMouseClickSimulator : MonoBehaviour
{
    public GraphicRaycaster mouseRaycaster;
    public UIFocusPiece focusPiece;

    void Update()
    {
        if (focusPiece.focused)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Raycasts through mouseRaycaster. The result is null when the click hits no
                // prompt.
                InputPromptUI promptUI = focusPiece.activeController.GetMousedOverComponent<InputPromptUI>(mouseRaycaster);
                if (promptUI != null)
                {
                    BaseController.CommandBlock block = default(BaseController.CommandBlock);
                    BaseController.Command cmd = default(BaseController.Command);
                    cmd.input = promptUI.input;
                    cmd.duration = 0.17f;

                    // The block gets a new list holding only this command.
                    block.commands = new List<BaseController.Command>();
                    block.commands.Add(cmd);

                    focusPiece.activeController.ExecuteCommands(block);
                }
            }
        }
    }
}
