/*
 * Fades the player's and the cat's character lights between transparent and their original colors.
 * Start collects each light's sprite renderer and stores its starting color in a parallel list.
 * While updating is switched on, Update moves one shared intensity toward a goal at a fixed rate
 * and lerps every light from clear to its stored color. OnDisable writes the stored colors back.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_ArchiveRoomController : MonoBehaviour
{
    /// <summary>
    /// Index i here matches index i in the matching original-color list, because Start fills both
    /// together.
    /// </summary>
    private List<SpriteRenderer> _playerLightsStella;
    private List<SpriteRenderer> _playerLightsCat;

    public float _playerLightIntensity;

    public float _playerLightIntensityGoal;
    public float _playerLightIntensitySeekRate;

    private List<Color> _playerBackgroundLightsOriginalColors;
    private List<Color> _catBackgroundLightsOriginalColors;
    /// <summary>
    /// This is off by default, so the lights keep their colors until SetUpdatePlayerLights(true) is
    /// called.
    /// </summary>
    private bool _updatePlayerLights = false;

    void Start()
    {
        _playerBackgroundLightsOriginalColors = new List<Color>();
        _catBackgroundLightsOriginalColors = new List<Color>();
        _playerLightsStella = new List<SpriteRenderer>();
        _playerLightsCat = new List<SpriteRenderer>();

        DynamicCharacterLight dylightStella = GameUtil.PlayerObject.GetComponentInChildren<DynamicCharacterLight>();
        DynamicCharacterLight dylightCat = GameUtil.CatObject.GetComponentInChildren<DynamicCharacterLight>();

        if (dylightStella != null)
        {
            foreach (var light in dylightStella._playerLightDefines)
            {
                _playerLightsStella.Add(light.lightObject);
                _playerBackgroundLightsOriginalColors.Add(light.lightObject.color);
            }
        }

        if (dylightCat != null)
        {
            foreach (var light in dylightCat._playerLightDefines)
            {
                _playerLightsCat.Add(light.lightObject);
                _catBackgroundLightsOriginalColors.Add(light.lightObject.color);
            }
        }
    }

    void Update()
    {
        if (_updatePlayerLights)
        {
            // Example: with intensity 0, goal 1 and rate 0.5, full color is reached after 2
            // seconds. At 0.5, each light has half its original RGB and alpha, since the lerp
            // starts from clear.
            _playerLightIntensity = Mathf.MoveTowards(_playerLightIntensity, _playerLightIntensityGoal, _playerLightIntensitySeekRate * Time.deltaTime);
            for (int i = 0; i < _playerLightsStella.Count; i++)
            {
                _playerLightsStella[i].color = Color.Lerp(Color.clear, _playerBackgroundLightsOriginalColors[i], _playerLightIntensity);
            }

            for (int i = 0; i < _playerLightsCat.Count; i++)
            {
                _playerLightsCat[i].color = Color.Lerp(Color.clear, _catBackgroundLightsOriginalColors[i], _playerLightIntensity);
            }
        }
    }

    public void SetPlayerLightIntensityGoal(float goal)
    {
        _playerLightIntensityGoal = goal;
    }

    public void SetUpdatePlayerLights(bool state)
    {
        _updatePlayerLights = state;
    }

    private void OnDisable()
    {
        // The null checks cover a disable that happens before Start has created the lists.
        if (_playerLightsStella != null)
        {
            for (int i = 0; i < _playerLightsStella.Count; i++)
            {
                _playerLightsStella[i].color = _playerBackgroundLightsOriginalColors[i];
            }
        }

        if (_playerLightsCat != null)
        {
            for (int i = 0; i < _playerLightsCat.Count; i++)
            {
                _playerLightsCat[i].color = _catBackgroundLightsOriginalColors[i];
            }
        }
    }
}
