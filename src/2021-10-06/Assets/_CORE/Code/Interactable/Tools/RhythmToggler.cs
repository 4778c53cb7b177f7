/*
 * Plays a cycle of beats in time with a BPM clock, using either game time or the audio DSP clock.
 * Each Update turns the seconds since StartTime into a beat index, then plays every beat reached
 * since the last frame, wrapping around _beats. StartTime is taken from the clock on first read
 * and reset on enable when _resetOnEnable is set. WaitForNextMeasure holds playback until the
 * index lands on the first beat of a cycle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RhythmToggler : MonoBehaviour {

    public bool _resetOnEnable;
    float _startTime = -1f;

    public int _BPM = 60;
    public List<Beat> _beats = new List<Beat>();

    int _lastBeat = -1;

    public float _currentTime;

    public bool _useAudioTime;
    bool _waitForNextMeasure = true;
    

    private bool ShowOptionalMusicTip () {
        if (_useAudioTime) {
            return true;
        }
        return false;
    }

	void Update () {
        _currentTime = GetCurrentTime();
        float currentSeconds = GetCurrentTime() - StartTime;

        // Example: at 120 BPM, 3.2 s elapsed gives beat 6, which plays _beats[2] when there are
        // four beats. _beats needs at least one entry, since indices are taken modulo its count.
        int currentBeat = Mathf.FloorToInt(currentSeconds * (_BPM / 60f));

        if (_waitForNextMeasure)
        {
            // Keeps _lastBeat current while waiting, so the catch-up loop below doesn't replay the
            // beats passed meanwhile.
            if(currentBeat % _beats.Count != 0)
            {
                _lastBeat = currentBeat;
                return;
            }
            _waitForNextMeasure = false;
        }

        // Time went backwards, for example after a reset, so counting restarts from beat 0.
        if(currentBeat < _lastBeat)
        {
            _lastBeat = -1;
        }
        // Plays each beat crossed since the last frame in order, so a long frame skips none; only
        // the last of them stays marked active.
        while(currentBeat > _lastBeat)
        {
            _lastBeat++;
            _beats[_lastBeat % _beats.Count].Play();
            foreach(Beat beat in _beats)
            {
                beat._isActive = (beat == _beats[_lastBeat % _beats.Count]);
            }
        }
        _lastBeat = currentBeat;
	}

    void OnEnable()
    {
        if(_resetOnEnable)
        {
            StartTime = GetCurrentTime();
        }
    }

    float GetCurrentTime()
    {
        if(_useAudioTime)
        {
            return (float)AudioSettings.dspTime;
        }
        else
        {
            return Time.time;
        }

    }

    float StartTime {
        get {
            if(_useAudioTime) {
                // -1 marks an unset start, and the first read pins it to the current clock.
                if(_startTime == -1f) {
                    StartTime = (float)AudioSettings.dspTime;
                }
                return _startTime;
            }
            else {
                if(_startTime == -1f) {
                    StartTime = Time.time;
                }
                return _startTime;
            }
        }
        set {
            _startTime = value;
        }
    }

    public void WaitForNextMeasure(){
        _waitForNextMeasure = true;
    }

    [System.Serializable]
    public class Beat
    {
        public string label;
        public List<GameObject> _enable;
        public List<GameObject> _disable;
        public List<UnityEvent> _events;

        [HideInInspector]
        public bool _isActive;

        public void Play()
        {
            foreach (GameObject item in _enable)
            {
                item.SetActive(true);
            }
            foreach (GameObject item in _disable)
            {
                item.SetActive(false);
            }
            foreach (UnityEvent item in _events)
            {
                item.Invoke();
            }
        }

        Color IsActive () {
            if (_isActive) {
                return Color.green;
            }
            return new Color(1f, 1f, 1f, 1f);
        }

    }
}
