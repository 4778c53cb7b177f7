/*
 * Wraps the MenuSlider on the same object. When enabled, it loads the saved vibration into the
 * slider. Each value change invokes SliderValueChanged for the settings and plays the select sound
 * through the slider's audio manager.
 */
using UnityEngine;

// Slider of the vibration intensity: at zero the vibrations are off; applied by the game settings.
public class VibrationSliderController : MonoBehaviour
{
    public string _selectSound = "Select";
    public ActionDelegate<System.Action> SliderValueChanged = new ActionDelegate<System.Action>();

    private MenuSlider _slider;

    public float SliderValue => _slider.value;

    public bool VibrationEnabled => _slider.value > 0f;

    private void Awake()
    {
        _slider = GetComponent<MenuSlider>();
        _slider.onValueChanged.AddListener(value => SliderChanged());
    }

    private void OnEnable()
    {
        SaveOptions options = SaveManager.GetInstance().GetSaveOptions;
        // Saved vibration that is switched off loads as 0, so zero stands for off, and
        // VibrationEnabled reads that back.
        _slider.value = options.vibrationEnabled ? options.vibrationIntensity : 0f;
    }

    private void SliderChanged()
    {
        ActionDelegateOverride.Invoke(SliderValueChanged);
        if (_slider.AudioManager != null && !string.IsNullOrEmpty(_selectSound))
        {
            _slider.AudioManager.PlaySound(_selectSound);
        }
    }
}
