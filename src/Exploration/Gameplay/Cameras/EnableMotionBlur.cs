/*
 * Turns on motion blur for the exploration camera while this component is enabled, and turns it
 * off when disabled.
 */
using UnityEngine;

public class EnableMotionBlur : MonoBehaviour 
{
    private CameraBlurManager _blurManager;
    void Awake()
    {
        _blurManager = GameUtil.ExplorationCamera.GetComponent<CameraBlurManager>();
    }

    void OnEnable()
    {
        _blurManager.EnableBlur(); 
    }

    void OnDisable()
    {
        _blurManager.DisableBlur();
    }

}
