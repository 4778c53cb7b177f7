/*
 * Binds a menu slider to one exposed audio mixer volume picked by _soundType. On enable it reads
 * the mixer value and converts it to a slider position; each slider change converts back, writes
 * the mixer parameter and plays a select sound.
 */
using UnityEngine;


public class SoundSliderController : MonoBehaviour
{
    public SoundSlider _soundType;

    public string _selectSound = "Select";
    private MenuSlider _slider;

    void Awake()
    {
        _slider = GetComponent<MenuSlider>();
        // The lambda drops the passed value; SliderChanged reads _slider.value itself.
        _slider.onValueChanged.AddListener((float a) => { SliderChanged(); });
    }

    void OnEnable()
    {
        // Stays 0 when _soundType matches none of the cases.
        float volume = 0;

        switch (_soundType)
        {
            case SoundSlider.MASTER:
                GameUtil.audioMusic.audioMixer.GetFloat("MasterVolume", out volume);
                break;
            case SoundSlider.MUSIC:
                GameUtil.audioMusic.audioMixer.GetFloat("MusicVolume", out volume);
                break;
            case SoundSlider.AMBIENCE:
                GameUtil.audioMusic.audioMixer.GetFloat("AmbienceVolume", out volume);
                break;
            case SoundSlider.SFX:
                GameUtil.audioMusic.audioMixer.GetFloat("SFXVolume", out volume);
                break;
            case SoundSlider.VOICEOVERS:
                // Voiceovers are stored under the SubtitleVolume mixer parameter.
                GameUtil.audioMusic.audioMixer.GetFloat("SubtitleVolume", out volume);
                break;
        }

        _slider.value = SaveOptions.ConvertAudioVolumeToFloat(volume);
    }

    void SliderChanged()
    {
        float volume = SaveOptions.ConvertAudioFloatToVolume(_slider.value);

        switch (_soundType)
        {
            case SoundSlider.MASTER:
                GameUtil.audioMusic.audioMixer.SetFloat("MasterVolume", volume);
                break;
            case SoundSlider.MUSIC:
                GameUtil.audioMusic.audioMixer.SetFloat("MusicVolume", volume);
                break;
            case SoundSlider.AMBIENCE:
                GameUtil.audioMusic.audioMixer.SetFloat("AmbienceVolume", volume);
                break;
            case SoundSlider.SFX:
                GameUtil.audioMusic.audioMixer.SetFloat("SFXVolume", volume);
                break;
            case SoundSlider.VOICEOVERS:
                GameUtil.audioMusic.audioMixer.SetFloat("SubtitleVolume", volume);
                break;
        }

        // The sound plays only when the slider has an audio manager and a non-empty sound name, so
        // an empty _selectSound silences it.
        if (_slider.AudioManager != null && !string.IsNullOrEmpty(_selectSound))
        {
            _slider.AudioManager.PlaySound(_selectSound);
        }
    }
}
