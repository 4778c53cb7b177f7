/*
 * Shows an emote with an up or down arrow above a spirit when its mood value rises or falls. It
 * finds the spirit's managers among its parents and listens for mood changes. Each change cancels
 * any pending display and starts a delayed one, which waits for conversation bubbles to clear
 * before showing the sprite paired with the mood state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoodChangeIndicator : MonoBehaviour
{
    public SpriteRenderer _spriteRenderer;
    public GameObject _emoteObject;
    public GameObject _upArrow;
    public GameObject _downArrow;
    public MoodSpritePair[] _moodSpritePairs;

    private SpiritManager _spiritManager;
    private ConversationManager _conversationManager;
    private MoodState _lastDisplayedMoodState;
    SpiritInteractionMenuResponse _spiritMenuAction;

    bool _isStartDone;
    float _lastMood;

    void Start()
    {
        Initialize();
        _isStartDone = true;
    }
    private void OnEnable()
    {
        
        // OnEnable runs before Start, so the first setup is left to Start and only later enables
        // re-initialize, which avoids subscribing twice.
        if (_isStartDone)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        _spiritManager = GetComponentInParent<SpiritManager>();
        if (_spiritManager == null) 
        { 
            return; 
        }

        _conversationManager = _spiritManager.GetComponentInChildren<ConversationManager>();
        _spiritMenuAction = _spiritManager.GetComponentInChildren<SpiritInteractionMenuResponse>();
        if (_spiritMenuAction)
        {
            _spiritMenuAction.InteractionStarted += SpiritMenuInteractionStarted;
        }

        _spiritManager._state.SpiritMoodChanged += OnMoodChange;
        _lastMood = _spiritManager._state.mood;
    }

    void OnDisable()
    {
        if (_spiritManager == null)
        {
            return;
        }

        _spiritManager._state.SpiritMoodChanged -= OnMoodChange;

        if (_spiritMenuAction)
        {
            _spiritMenuAction.InteractionStarted -= SpiritMenuInteractionStarted;
        }
    }

    void SpiritMenuInteractionStarted()
    {
    }

    void OnMoodChange(float newMood, MoodBuffStateChange change)
    {
        // The mood state is read when the change happens, and the coroutine shows that state even
        // if the mood changes again during its wait.
        MoodState state = _spiritManager.moodState;
        StopAllCoroutines();

        // A rise always shows an up arrow. A drop shows a down arrow unless it came from a buff
        // expiring, and equal values show nothing; _lastMood updates in every case.
        if (newMood > _lastMood)
        {
            StartCoroutine(DisplayMood(state, true, true));
        }
        else if (newMood < _lastMood && change != MoodBuffStateChange.EXPIRED)
        {
            StartCoroutine(DisplayMood(state, true, false));
        }

        _lastMood = newMood;
    }

    public IEnumerator DisplayMood(MoodState moodState, bool showChange = false, bool increase = false)
    {
        // The wait is 0.2 s, then as long as a bubble is active, then 0.5 s more; the
        // StopAllCoroutines call in OnMoodChange restarts this wait on every new change.
        yield return new WaitForSeconds(0.2f);

        // wait for conversation bubble to show/unshow
        while (_conversationManager != null && _conversationManager.hasActiveBubble)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);

        // default is false for the arrow up or down
        _upArrow.SetActive(false);
        _downArrow.SetActive(false);

        if (showChange)
        {
            if (increase)
            {
                _upArrow.SetActive(true);
            }
            else
            {
                _downArrow.SetActive(true);
            }
        }

        // If no pair matches the state, the arrows still update but the sprite and emote stay as
        // they were.
        for (int i = 0; i < _moodSpritePairs.Length; ++i)
        {
            if (_moodSpritePairs[i].moodState == moodState)
            {
                _spriteRenderer.sprite = _moodSpritePairs[i].sprite;
                // Turning the emote object off and then on restarts its enable behaviour even if
                // it was already active.
                _emoteObject.SetActive(false);
                _emoteObject.SetActive(true);
                _lastDisplayedMoodState = moodState;
                break;
            }
        }
    }

    [System.Serializable]
    public struct MoodSpritePair
    {
        public Sprite sprite;
        public MoodState moodState;
    }
}
