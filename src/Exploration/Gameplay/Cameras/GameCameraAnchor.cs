using UnityEngine;

/// <summary>
/// This is used by objects that need to be anchored to the game screen.
/// </summary>
public class GameCameraAnchor : tk2dCameraAnchor 
{
    /// <summary>
    /// Anchors to the exploration camera's screen camera rather than to a parent camera.
    /// </summary>
    void Awake()
    {
        _isChildOfCamera = false;
        AnchorCamera = GameUtil.ExplorationCamera.ScreenCamera;
    }
}
