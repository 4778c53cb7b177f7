/*
 * Wraps the MenuSlider on the same object. When enabled, it loads the saved text bubble scale into
 * the slider. Each value change invokes SliderValueChanged for the settings and plays the select
 * sound through the slider's audio manager.
 */
using UnityEngine;

// Slider of the text bubble scale; applied by the game settings.
public class TextScaleSliderController : MonoBehaviour
{
    public string _selectSound = "Select";
    public ActionDelegate<System.Action> SliderValueChanged = new ActionDelegate<System.Action>();

    private MenuSlider _slider;

    public float SliderValue => _slider.value;

    private void Awake()
    {
        _slider = GetComponent<MenuSlider>();
        _slider.onValueChanged.AddListener(value => SliderChanged());
    }

    private void OnEnable()
    {
        _slider.value = SaveManager.GetInstance().GetSaveOptions.textBubbleScale;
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
