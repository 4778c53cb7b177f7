/*
 * Drives a prompt text from PlatformManager's active-user check every frame: it pulses in
 * brightness until a user is active and the loading object is shown, then switches once to the
 * loading label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressToValidateUser : MonoBehaviour
{
    public Text _text;
    public GameObject _loadingObject;
    float _pollStartTime = 0;
    bool _loadingText = false;

    // Start is called before the first frame update
    void Start()
    {
        _pollStartTime = Time.realtimeSinceStartup + 0.15f;
    }

    // Update is called once per frame
    void Update()
    {
        if (!PlatformManager.Instance.HasActiveUser() || !_loadingObject.activeSelf)
        {
            // Adding 0.15 cancels the offset stored in Start, so the pulse starts at full white;
            // PingPong swings 0 to 1 and back every two seconds, fading towards 65% white, alpha
            // included.
            _text.color = Color.Lerp(Color.white, Color.white * 0.65f, Mathf.PingPong(Time.realtimeSinceStartup + 0.15f - _pollStartTime, 1));
            _loadingText = false;
        }
        else
        {
            if (!_loadingText)
            {
                _text.color = Color.white;
                _text.text = "Global.Loading";
                _loadingText = true;
            }
        }
    }
}
