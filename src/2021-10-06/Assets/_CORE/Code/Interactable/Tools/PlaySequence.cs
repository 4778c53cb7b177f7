/*
 * Runs its phases one after another: each phase's objects are registered with this sequence and
 * restarted, and the next phase starts only when none of them reports isActive. OnEnable starts
 * the Play coroutine, first resetting to phase 0 when _restartOnEnable is set or the stored index
 * is out of range, and otherwise resuming the stored phase. OnDisable stops the coroutine but
 * keeps the index. After the last phase it clears _currentPhase, drops isPlaying, which
 * WaitForPlaySequenceEnd polls, and raises SequenceCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaySequence : MonoBehaviour
{
    [Serializable]
    public class SequencePhase
    {
        public List<SequentiableBehaviour> _sequenceObjects = new List<SequentiableBehaviour>();
    }

    public delegate void SequenceCompletedHandler(PlaySequence self);
    public event SequenceCompletedHandler SequenceCompleted;

    public List<SequencePhase> _phases = new List<SequencePhase>();
    public bool _restartOnEnable;

    [HideInInspector]
    public Character sequenceCharacter;
    [NonSerialized]
    public SequencePhase _currentPhase;

    /// <summary>
    /// -1 means not yet started; OnEnable sees it as out of range and resets to 0.
    /// </summary>
    private int _phaseIndex = -1;
    private bool _playing;

    internal bool isPlaying
    {
        get { return _playing; }
    }

    private void OnEnable()
    {
        // A reset hides every phase's objects so that later phases stay off until their turn;
        // objects on this game object are skipped, since deactivating them would disable this
        // component too.
        if (_restartOnEnable || _phaseIndex < 0 || _phaseIndex >= _phases.Count)
        {
            _phaseIndex = 0;
            foreach (SequencePhase phase in _phases)
            {
                foreach (SequentiableBehaviour sequenceObject in phase._sequenceObjects)
                {
                    if (sequenceObject != null && sequenceObject.gameObject != gameObject)
                    {
                        sequenceObject.gameObject.SetActive(false);
                    }
                }
            }
        }
        _playing = true;
        StartCoroutine(Play());
    }

    private void OnDisable()
    {
        // Disabling mid-phase keeps _phaseIndex, so the next enable replays that same phase from
        // its start.
        StopAllCoroutines();
        _playing = false;
    }

    private IEnumerator Play()
    {
        for (; _phaseIndex < _phases.Count; _phaseIndex++)
        {
            _currentPhase = _phases[_phaseIndex];
            foreach (SequentiableBehaviour sequenceObject in _currentPhase._sequenceObjects)
            {
                if (sequenceObject != null)
                {
                    sequenceObject.Register(this);
                    if (sequenceObject.gameObject != gameObject)
                    {
                        // Switching off and on again restarts an object that is already active.
                        sequenceObject.gameObject.SetActive(false);
                        sequenceObject.gameObject.SetActive(true);
                    }
                }
            }
            // Checked once per frame. Null entries are ignored, so an empty phase or a phase of
            // only nulls ends at once.
            while (_currentPhase._sequenceObjects.Exists(p => p != null && p.isActive))
            {
                yield return null;
            }
        }
        _currentPhase = null;
        _playing = false;
        if (SequenceCompleted != null)
        {
            SequenceCompleted(this);
        }
    }
}
