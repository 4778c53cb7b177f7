/*
 * Asks the pause screen to raise a video request, without base activation.
 */
using UnityEngine;

public class PlayVideoMenuAction : BaseMenuAction
{
    public string _videoName;

    public override void Activate()
    {
        PauseScreen.GetInstance().RequestVideo(_videoName);
    }
}
