/*
 * Menu option that cycles through screen resolutions ordered by width. OnEnable builds the list
 * from six fixed sizes, the display's reported resolutions and the saved size, then selects the
 * saved size. Each cycle moves one entry with wrap-around. The choice is only exposed through
 * resolution, since nothing here changes the screen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChangeResolutionMenuAction : BaseMenuAction
{
    /// <summary>
    /// These sizes are offered even when the display does not report them. The list is shared
    /// across instances and copied into each instance's list.
    /// </summary>
    public static List<ScreenResolution> _fixedResolutions = new List<ScreenResolution>()
    {
        new ScreenResolution(1920, 1080),
        new ScreenResolution(1600, 900),
        new ScreenResolution(1440, 1080),
        new ScreenResolution(1280, 720),
        new ScreenResolution(1024, 768),
        new ScreenResolution(800, 600)
    };

    public TextMeshProUGUI _uiText;

    private ScreenResolution _usedResolution;

    private int _usedSettingIndex;

    private List<ScreenResolution> _allResolutions = new List<ScreenResolution>();

    public ScreenResolution resolution
    {
        get { return _usedResolution; }
    }

    protected override void Awake()
    {
        base.Awake();

        if (_uiText == null)
        {
            _uiText = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    protected override void Start()
    {
        base.Start();
        _uiText.text = GetResolutionString();
    }

    private void OnEnable()
    {
        _allResolutions.Clear();
        _allResolutions.AddRange(_fixedResolutions);

        // Contains uses the struct's field-by-field equality, so a size reported more than once,
        // for example at several refresh rates, is added only once. Sizes under 600 pixels tall
        // are dropped.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            ScreenResolution newResolution = new ScreenResolution(Screen.resolutions[i].width, Screen.resolutions[i].height);
            if (!_allResolutions.Contains(newResolution) && newResolution.height >= 600)
            {
                _allResolutions.Add(newResolution);
            }
        }

        _usedResolution = new ScreenResolution(SaveManager.GetInstance().GetSaveOptions.screenWidth, SaveManager.GetInstance().GetSaveOptions.screenHeight);

        // The saved size is added even when it is under 600 tall or not reported, so the current
        // choice can be found in the list.
        if (!_allResolutions.Contains(_usedResolution))
        {
            _allResolutions.Add(_usedResolution);
        }

        // Sorted by width only, and List.Sort is unstable, so sizes of equal width such as
        // 1440x1080 and 1440x900 can land in either order. Example: the fixed sizes plus 2560x1440
        // give widths 800, 1024, 1280, 1440, 1600, 1920, 2560.
        _allResolutions.Sort((ScreenResolution a, ScreenResolution b) => a.width.CompareTo(b.width));

        _uiText.text = GetResolutionString();

        for (int i = 0; i < _allResolutions.Count; i++)
        {
            if (_allResolutions[i].height == _usedResolution.height && _allResolutions[i].width == _usedResolution.width)
            {
                _usedSettingIndex = i;
            }
        }
    }

    public override void Activate()
    {
        CycleRight();
    }

    public override void CycleRight()
    {
        bool foundCurrent = false;

        for (int i = 0; i < _allResolutions.Count; i++)
        {
            // Matches on width and height. From the last entry it wraps to the first, for example
            // from 2560x1440 back to 800x600.
            if (_allResolutions[i].width == _usedResolution.width && _allResolutions[i].height == _usedResolution.height)
            {
                foundCurrent = true;

                if (i == _allResolutions.Count - 1)
                {
                    _usedSettingIndex = 0;
                }
                else
                {
                    _usedSettingIndex = i + 1;
                }

                _usedResolution = _allResolutions[_usedSettingIndex];
                _uiText.text = GetResolutionString();

                base.CycleRight();
                break;
            }
        }

        // On a miss, right picks the last entry and left (below) picks the first, without calling
        // the base.
        if (!foundCurrent)
        {
            _usedResolution = _allResolutions[_allResolutions.Count - 1];
            _uiText.text = GetResolutionString();
        }
    }

    public override void CycleLeft()
    {
        bool foundCurrent = false;

        for (int i = _allResolutions.Count - 1; i >= 0; i--)
        {
            if (_allResolutions[i].width == _usedResolution.width && _allResolutions[i].height == _usedResolution.height)
            {
                foundCurrent = true;

                if (i == 0)
                {
                    _usedSettingIndex = _allResolutions.Count - 1;
                }
                else
                {
                    _usedSettingIndex = i - 1;
                }

                _usedResolution = _allResolutions[_usedSettingIndex];
                _uiText.text = GetResolutionString();

                base.CycleLeft();
                break;
            }
        }

        if (!foundCurrent)
        {
            _usedResolution = _allResolutions[0];
            _uiText.text = GetResolutionString();
        }
    }

    private string GetResolutionString()
    {
        return _usedResolution.width + "x" + _usedResolution.height;
    }

    [System.Serializable]
    public struct ScreenResolution
    {
        public int width;

        public int height;

        public ScreenResolution(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
