/*
 * On enable, loads the saved screenshake intensity into a MenuSlider. On each slider change it
 * raises SliderValueChanged and plays _selectSound.
 */
using UnityEngine;

public class ScreenshakeSliderController : MonoBehaviour
{
    public string _selectSound = "Select";
    public ActionDelegate<System.Action> SliderValueChanged = new ActionDelegate<System.Action>();

    private MenuSlider _slider;
    public float SliderValue
    {
        get
        {
            return _slider.value;
        }
    }

    void Awake()
    {
        _slider = GetComponent<MenuSlider>();
    }

    void OnEnable()
    {
        // The value is set before AddListener, so loading it doesn't run the listener added in
        // this call.
        _slider.value = SaveManager.GetInstance().GetSaveOptions.screenshakeIntensity;
        _slider.onValueChanged.AddListener((a) => { SliderChanged(); });
    }

    void SliderChanged()
    {
        ActionDelegateOverride.Invoke(SliderValueChanged);

        // An empty sound name or a missing AudioManager skips only the sound; the delegate has
        // already fired.
        if (_slider.AudioManager != null && string.IsNullOrEmpty(_selectSound) == false)
        {
            _slider.AudioManager.PlaySound(_selectSound);
        }
    }
}
