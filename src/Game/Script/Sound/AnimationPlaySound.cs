/*
 * Plays sounds named in tk2d animation events shaped Action:SoundName[:Chance]. PlaySound plays
 * once, optionally with the given probability. PlayLoop starts a loop once and tracks it by name,
 * and StopLoop stops it. Update stops all tracked loops together when the clip that started the
 * latest loop is no longer playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationPlaySound : MonoBehaviour 
{

    public AudioManager _audioManager;
    public tk2dSpriteAnimator _animator;
    List<string> _activeSoundLoops = new List<string>();
    string _animationName;
    Transform _rbRoot;

    void Reset()
    {
        _rbRoot = GetComponentInParent<Rigidbody2D>().transform;
        _animator = _rbRoot.GetComponentInChildren<tk2dSpriteAnimator>();
        _audioManager = _rbRoot.GetComponentInChildren<AudioManager>();
    }

    void OnEnable()
    {
        _animator.AnimationEventTriggered += AnimationTriggeredCallback;
    }
    void OnDisable()
    {
        _animator.AnimationEventTriggered -= AnimationTriggeredCallback;
    }

    void AnimationTriggeredCallback(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip, int frame, string eventName)
    {
        var eventSlice = eventName.Split(':');
        if (eventSlice[0] == "PlaySound")
        {
            // The chance is parsed with invariant culture, so "0.25" reads the same on any locale
            // and plays about one time in four; with no third field the sound always plays.
            if (eventSlice.Length < 3 || Random.value < float.Parse(eventSlice[2], System.Globalization.CultureInfo.InvariantCulture))
                _audioManager.PlaySound(eventSlice[1]);
        }
        else if (eventSlice[0] == "PlayLoop" && !_activeSoundLoops.Contains(eventSlice[1]))
        {
            _animationName = _animator.CurrentClip.name;
            _audioManager.PlaySound(eventSlice[1]);
            _activeSoundLoops.Add(eventSlice[1]);

        }
        else if (eventSlice[0] == "StopLoop")
        {
            _audioManager.StopLoop(eventSlice[1]);
            if (_activeSoundLoops.Contains(eventSlice[1]))
            {
                _activeSoundLoops.Remove(eventSlice[1]);
            }
        }


    }
    void Update()
    {
        if (_activeSoundLoops.Count > 0 && !_animator.IsPlaying(_animationName))
        {
            foreach (var loopingSoundName in _activeSoundLoops)
            {
                _audioManager.StopLoop(loopingSoundName);
            }
            _activeSoundLoops.Clear();
        }
    }
}
