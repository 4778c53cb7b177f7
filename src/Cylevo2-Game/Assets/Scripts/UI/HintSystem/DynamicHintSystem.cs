/*
 * Queues and shows one gameplay hint at a time. ActivateHint validates a request and stores it
 * with its arrival time, keyed by the hint type's integer value. Each Update, UpdateQueue moves
 * stored hints whose delay has elapsed into a FIFO. When nothing is showing and no level is
 * loading, the next key is taken out, shown as screen-space or world-space text through fade
 * objects, and removed from storage. A shown hint hides after its showing time, or on HideHint,
 * HideCurrentHint, a level change or a controller disconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Rewired;

public class DynamicHintSystem : BaseSystem
{
    private HintFilterCategory activeFilters = HintFilterCategory.NO_FILTER;
    [HideInInspector]public HashSet<int> _onlyOnceHintsShowed = new HashSet<int>();
    /// <summary>
    /// Hints waiting for their delay or their turn; a key leaves when it is shown or cancelled.
    /// </summary>
    public Dictionary<int, ActiveHint> _activeFilteredHints = new Dictionary<int, ActiveHint>();
    /// <summary>
    /// Keys whose delay has elapsed, in the order they became due; a key can stay here after its
    /// entry is cancelled and is then skipped when dequeued.
    /// </summary>
    public Queue<int> _waitingToShow = new Queue<int>();
    private HintDisplayOptions _defaultOptions = new HintDisplayOptions { _type = HintDisplayType.GLOBAL };
    public HintFilterCategory ActiveFilters
    {
        get => activeFilters;
        set => activeFilters = value;
    }

    public TMP_Text _screenSpaceText;
    
    public FadeEverything _screenSpaceFadeIn;
    public FadeEverything _screenSpaceFadeOut;
    
    public Transform _worldSpaceSetupHolder;
    public TMP_Text _worldSpaceText;
    
    public FadeEverything _worldSpaceFadeIn;
    public FadeEverything _worldSpaceFadeOut;
    
    private ActiveHint _currentlyShowing;
    /// <summary>
    /// Unscaled time at which the current hint started; pausing pushes it forward so paused time
    /// does not count toward the showing time.
    /// </summary>
    private float _fadeStartTime;
    
    public override void Awake()
    {
        base.Awake();
        
        GameUtil.DynamicHintSystem = this;
        // Added in Awake and removed in OnDestroy, so a disconnect hides the current hint for this
        // object's whole life.
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
    }

    public override void OnDestroy()
    {
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }


    private void OnEnable()
    {
        LevelTransitioner.GetInstance().CurrentLevelChanged += OnLevelChanged;
    }

    private void OnDisable()
    {
        LevelTransitioner.GetInstance().CurrentLevelChanged -= OnLevelChanged;
    }

    public override void Load()
    {
        SaveManager.GetInstance().CurrentSaveGame.LoadDynamicHintSystem(this);
    }

    public override void Save()
    {
        SaveManager.GetInstance().CurrentSaveGame.SaveDynamicHintSystem(this);
    }

    private void OnLevelChanged()
    {
        ClearAllHints();
    }

    public void ClearAllHints()
    {
        _activeFilteredHints.Clear();
        ActiveFilters = HintFilterCategory.NO_FILTER;
        _waitingToShow.Clear();
        HideCurrentHint();
    }
    
    public void ActivateHint(HintType hint, HintDisplayOptions options)
    {
        // While this flag is set, every request also clears whatever is pending or showing.
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_DYNAMIC_HINTS))
        {
            ClearAllHints();
            return;
        }
        
        HintData hintData = GameUtil.DataManager.GetHintData(hint);
        if (hintData == null)
            return;
        
        if (!hintData.CanShowHint())
            return;
        
        int hintKey = (int) hintData.type;
        // Rejected when the hint's category shares a bit with an active filter; hints in NO_FILTER
        // are never blocked this way.
        if (HintFilter.AnyFlagInCommon(ActiveFilters, hintData.filterCategory) && hintData.filterCategory != HintFilterCategory.NO_FILTER)
            return;
            
        // Duplicates are ignored: a hint already waiting, or the one on screen, is not added
        // again, so its first arrival time stands.
        if (!_activeFilteredHints.ContainsKey(hintKey)
            && (_currentlyShowing == null || _currentlyShowing.type != hint))
        {
            _activeFilteredHints.Add(hintKey, new ActiveHint
            {
                type = hint,
                data = hintData,
                options = options,
                timeAdded = Time.time
            });
        }
    }

    public void ActivateHint(HintType hint)
    {
        ActivateHint(hint, _defaultOptions);
    }
    
    // Stop waiting to get to show, but *not* actively showing
    public void CancelHint(HintType hint)
    {
        int hintKey = (int) hint;
        if (_activeFilteredHints.ContainsKey(hintKey))
        {
            _activeFilteredHints.Remove(hintKey);
        }
    }

    public void HideHint(HintType hint)
    {
        // If its queued up, cancel it first
        CancelHint(hint);
        
        if (_currentlyShowing == null)
            return;
        
        if (_currentlyShowing.type != hint)
            return;
            
        HideCurrentHint();
    }
    
    /// <summary>
    /// Any pending freeze is cancelled, time is unfrozen when the hint's data asks for freezing,
    /// and the fade-out object is switched off and on again so its fade restarts from the
    /// beginning.
    /// </summary>
    public void HideCurrentHint()
    {
        if (_currentlyShowing == null)
            return;

        CancelInvoke(nameof(FreezeTime));
        if (_currentlyShowing.data.freezeTimeWhileShowing)
            UnfreezeTime();
        
        switch (_currentlyShowing.options._type)
        {
            case HintDisplayType.GLOBAL:
            {
                _screenSpaceFadeIn.gameObject.SetActive(false);
                _screenSpaceFadeOut.gameObject.SetActive(false);
                _screenSpaceFadeOut.gameObject.SetActive(true);
                break;
            }
            case HintDisplayType.WORLD:
            {
                _worldSpaceFadeIn.gameObject.SetActive(false);
                _worldSpaceFadeOut.gameObject.SetActive(false);
                _worldSpaceFadeOut.gameObject.SetActive(true);
                break;
            }
        }

        _currentlyShowing = null;
    }

    private void Update()
    {
        UpdateQueue();
        
        if (_currentlyShowing == null
            && _waitingToShow.Count > 0
            && !LevelTransitioner.GetInstance().isLoading)
        {
            int hintKey = _waitingToShow.Dequeue();
            
            // The entry is removed from storage now, so UpdateQueue cannot enqueue this key again;
            // a missing entry means the hint was cancelled after being queued.
            _activeFilteredHints.TryGetValue(hintKey, out ActiveHint hintToShow);
            _activeFilteredHints.Remove(hintKey);
            
            if (hintToShow == null)
            {
                _activeFilteredHints.Remove(hintKey);
                return;
            }
                
            // A show-once hint already seen is dropped; nothing else is shown until the next
            // frame.
            if (hintToShow.data.onlyShowOnce && _onlyOnceHintsShowed.Contains((int) hintToShow.type))
                return;
            
            _currentlyShowing = hintToShow;

            if (_currentlyShowing.data.onlyShowOnce)
            {
                _onlyOnceHintsShowed.Add((int) _currentlyShowing.type);
            }
            
            _fadeStartTime = Time.unscaledTime;

            var showTime = 0f;
            
            switch (_currentlyShowing.options._type)
            {
                case HintDisplayType.GLOBAL:
                {
                    GameUtil.ReplaceGlyphs(0, _screenSpaceText, _currentlyShowing.data.message);
                    
                    _screenSpaceFadeOut.gameObject.SetActive(false);
                    _screenSpaceFadeIn.gameObject.SetActive(false);
                    // Switching the fade-in off and then on restarts it even if it was already
                    // active.
                    _screenSpaceFadeIn.gameObject.SetActive(true);
                    
                    // The freeze starts once the fade-in is over plus half a second: 1 second
                    // before fading and a 0.5 second fade give 2 seconds.
                    showTime = _screenSpaceFadeIn._timeBeforeFade + _screenSpaceFadeIn._fadeTime + .5f;
                    break;
                }
                case HintDisplayType.WORLD:
                {
                    _worldSpaceSetupHolder.position = _currentlyShowing.options._hintDisplayWorldPosition.position;
                    GameUtil.ReplaceGlyphs(0, _worldSpaceText, _currentlyShowing.data.message);
                    
                    _worldSpaceFadeOut.gameObject.SetActive(false);
                    _worldSpaceFadeIn.gameObject.SetActive(false);
                    _worldSpaceFadeIn.gameObject.SetActive(true);
                    
                    showTime = _worldSpaceFadeIn._timeBeforeFade + _worldSpaceFadeIn._fadeTime + .5f;
                    break;
                }
            }
            
            if (_currentlyShowing.data.freezeTimeWhileShowing)
                Invoke(nameof(FreezeTime), showTime);
            if (_currentlyShowing.data._isGameEventSpecified)
                GameUtil.EventManager.FireEvent(_currentlyShowing.data._gameEvent, new DynamicHintShowedEventParams(_currentlyShowing.data));
        }
        else if (_currentlyShowing != null && PauseScreen.GetInstance().IsGamePaused)
        {
            // Dont hide the hint if paused the game
            _fadeStartTime += Time.unscaledDeltaTime;
        }
        else if (_currentlyShowing != null &&
                 _currentlyShowing.data.showingTime >= 0 &&
                 (Time.unscaledTime >= _fadeStartTime + _currentlyShowing.data.showingTime || _fadeStartTime > Time.unscaledTime))
        {
            // Reached when the game is not paused and the hint's non-negative showing time has run
            // out, or when the start time lies in the future; a negative showing time keeps the
            // hint until it is hidden explicitly.
            HideCurrentHint();
        }
    }

    public void ResetHintShowOnce(HintType hint)
    {
        _onlyOnceHintsShowed?.Remove((int) hint);
    }
    
    /// <summary>
    /// Queues each stored hint whose delay, measured in scaled Time.time from its arrival, has
    /// elapsed. Keys already queued are skipped so a hint appears in the queue only once, and hints
    /// without data are never queued.
    /// </summary>
    private void UpdateQueue()
    {
        foreach(var hintKVP in _activeFilteredHints)
        {
            if (_waitingToShow.Contains(hintKVP.Key))
            {
                continue;
            }
            
            HintData hintData = GameUtil.DataManager.GetHintData((HintType) hintKVP.Key);
            
            // Check if its time to queue it
            if (hintData != null
                && Time.time >= hintKVP.Value.timeAdded + hintData.timeBeforeShowing)
            {
                _waitingToShow.Enqueue(hintKVP.Key);
            }
        }
    }

    private void FreezeTime()
    {
        GameUtil.AddTimeModifier(0);
    }
    
    private void UnfreezeTime()
    {
        GameUtil.RemoveTimeModifier(0);
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        HideCurrentHint();
    }

    /// <summary>
    /// A stored request: which hint, its data and display options, and the scaled time it arrived,
    /// from which UpdateQueue measures the delay.
    /// </summary>
    public class ActiveHint
    {
        public HintType type;
        public HintData data;
        public HintDisplayOptions options;
        public float timeAdded;
    }
}



/// <summary>
/// Where a hint is displayed: GLOBAL uses the screen-space text, while WORLD moves the world-space
/// holder to _hintDisplayWorldPosition, which only that mode reads.
/// </summary>
[Serializable]
public class HintDisplayOptions
{
    public HintDisplayType _type;
    public Transform _hintDisplayWorldPosition;
}
