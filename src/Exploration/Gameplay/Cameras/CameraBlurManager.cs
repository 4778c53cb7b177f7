using UnityEngine;

// The exploration camera's motion blur: on while any EnableMotionBlur asks for it.
public class CameraBlurManager : MonoBehaviour
{
    public Behaviour _blurEffect;

    private int _blurRequests;

    void Awake()
    {
        Apply();
    }

    public void EnableBlur()
    {
        _blurRequests++;
        Apply();
    }

    public void DisableBlur()
    {
        _blurRequests = Mathf.Max(0, _blurRequests - 1);
        Apply();
    }

    void Apply()
    {
        if (_blurEffect != null)
        {
            _blurEffect.enabled = _blurRequests > 0;
        }
    }
}
