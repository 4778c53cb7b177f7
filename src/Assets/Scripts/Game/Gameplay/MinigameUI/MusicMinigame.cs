/*
 * Runs a rhythm minigame. StartMiniGame resets state and activates the object. Each frame, Update
 * scrolls the chart, spawns notes and bars on the audio clock, and judges the oldest unjudged note
 * against the hit window between the enter and leave targets. Notes come from a randomly picked
 * PartitionData beat list, or from random rolls in random mode. Hits and misses recolor the note,
 * play particles and fire game events; a miss only flashes the target and play goes on. A
 * non-looping partition ends three seconds after its last note is judged, and StopMiniGame
 * destroys spawned notes and bars and resets the chart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class MusicMinigame : MonoBehaviour
{
    public GameObject _noteChart;
    public GameObject _bar;
    public Transform _barHolder;
    public Transform _notesHolder;
    public Transform _linesHolder;
    public Transform _spawnPosition;
    public Transform _exitPosition;
    public Transform _enterTarget;
    public Transform _leaveTarget;
    public MusicPrompt _topNotePrompt;
    public MusicPrompt _midNotePrompt;
    public MusicPrompt _bottomNotePrompt;
    public Color _successColor;
    public Color _failColor;
    public SpriteRenderer _target;
    /// <summary>
    /// Sets one note slot per beat, one bar every four beats, and the chart's scroll rate.
    /// </summary>
    public float _bpm = 60;
    /// <summary>
    /// Scales only the scroll rate; spawn timing stays on _bpm.
    /// </summary>
    public float _speed = 1;
    /// <summary>
    /// When true, each beat rolls a random note; when false, beats come from _usedPartition.
    /// </summary>
    public bool _spawnRandomPartition;
    public List<PartitionData> _partitions = new List<PartitionData>();
    /// <summary>
    /// When false, the round ends once every beat of the used partition has been spawned and
    /// judged.
    /// </summary>
    public bool _loopPartition = true;
    public ParticleSystem _goodHitParticles;
    public ParticleSystem _badHitParticles;
    public GameObject _shake;
    public Transform _textFadePointLeft;
    public Transform _textFadePointRight;

    /// <summary>
    /// Alpha change per second for key letters; for example, 2 fades a letter fully in or out in
    /// 0.5 s.
    /// </summary>
    public float _letterFadeTimeMult;
    public Transform _mask;
    public AnimationCurve _maskGrowCurve;
    public SpriteRenderer _targetGlow;
    public SpriteRenderer _textMask;
    public List<SortingGroup> _sortingGroups = new List<SortingGroup>();
    public List<SpriteRenderer> _spriteRenderers = new List<SpriteRenderer>();
    public InputPromptControllerPiece _inputPromptControllerPiece;

    [NonSerialized]
    public ActionDelegate<Action> MiniGameStopped = new ActionDelegate<Action>();

    private PlayerController _controller;
    /// <summary>
    /// World y of every lane line plus every midpoint between neighbours, sorted ascending;
    /// MusicBeat.notePosition indexes this list.
    /// </summary>
    private List<float> _possibleNotePositions = new List<float>();
    private Vector2 _chartInitialPosition;
    private float _chartEndPosX = -968;
    /// <summary>
    /// Every note spawned this round, in spawn order; _noteCounter points into it.
    /// </summary>
    private List<MusicPrompt> _notesSpawned = new List<MusicPrompt>();
    private float _barTime;
    private float _barExecutedTime;
    private Transform _templateNote;
    private bool _minigameStarted;
    /// <summary>
    /// Index in _notesSpawned of the next note to judge; every earlier note is already hit or
    /// missed.
    /// </summary>
    private int _noteCounter;
    private Color _originalTargetColor;
    private Color _fadedTargetColor;
    private SpriteMask _spriteMask;
    private bool _startedGameWithKeyboard;
    private Rewired.Controller _lastActiveController; //may be keyboard or mouse when starting with controller, as they're considered the same
    /// <summary>
    /// Beats of the partition picked for this round.
    /// </summary>
    private List<MusicBeat> _usedPartition = new List<MusicBeat>();
    /// <summary>
    /// Keyboard-only latch: true once the direction for the current note is back at zero, so one
    /// press cannot hit two notes.
    /// </summary>
    private bool _hasReleasedKeyboardKey = true;
    
    /// <summary>
    /// A press of this input is excluded from the early-press miss check in Update.
    /// </summary>
    public ConfigurableInput CancelInput { get => _cancelInput; set => _cancelInput = value; }
    private ConfigurableInput _cancelInput;

    private void Awake()
    {
        // Caches the mask and the parent character's player controller; the object then
        // deactivates itself, so it only shows after StartMiniGame.
        _spriteMask = _mask.GetComponent<SpriteMask>();
        _controller = GetComponentInParent<Character>()._controller as PlayerController;
        _inputPromptControllerPiece.Focus(_controller);
        _originalTargetColor = _target.color;
        _fadedTargetColor = Color.grey;
        gameObject.SetActive(false);
        if (_partitions == null || _partitions.Count <= 0) //if there is no partition to begin with, default to random
        {
            _spawnRandomPartition = true; 
        }
    }

    public void StartMiniGame()
    {
        // Both clocks start at the current audio time, so the first note and the first bar spawn
        // on the first Update after this call.
        InitValues();
        gameObject.SetActive(true);
        _nextNoteTime = AudioSettings.dspTime;
        _nextBarTime = AudioSettings.dspTime;
        _partitionNoteIndex = 0;
        _minigameStarted = true;
        _mask.localScale = new Vector3(0, _mask.localScale.y, 1);
        StartCoroutine(maskReveal());
    }

    /// <summary>
    /// Widens the mask along the grow curve as time runs from 0 to about 1 second.
    /// </summary>
    IEnumerator maskReveal()
    {
        float enterLerpTime = 0;

        while (enterLerpTime < 1)
        {
            enterLerpTime += Time.deltaTime;
            _mask.localScale = new Vector3(_maskGrowCurve.Evaluate(enterLerpTime), _mask.localScale.y, 1);

            yield return null;
        }
    }
    
    public void InitValues()
    {
        _textMask.forceRenderingOff = true;
        _target.color = _originalTargetColor;
        _noteCounter = 0;
        _notesSpawned.Clear();
        // Seconds per bar at four beats per bar; 60 bpm gives 4 s, 120 bpm gives 2 s.
        _barTime = (60 / _bpm) * 4;
        _chartInitialPosition = _noteChart.transform.position;
        _templateNote = _notesHolder.GetChild(0);
        _hasReleasedKeyboardKey = true;
        // The input mode is fixed here for the whole round.
        _startedGameWithKeyboard = GameUtil.GlyphsManager.IsPlayingWithKeyboard(_controller._playerId);
        _lastActiveController = ReInput.players.GetPlayer(_controller._playerId).controllers.GetLastActiveController();

        // In random mode, _usedPartition keeps its previous value.
        if (!_spawnRandomPartition && _partitions.Count > 0)
        {
            int randomIndex = Random.Range(0, _partitions.Count);
            _usedPartition = _partitions[randomIndex]._partition;
        }

        _possibleNotePositions.Clear();
        foreach (Transform linePosition in _linesHolder)
        {
            _possibleNotePositions.Add(linePosition.position.y);
        }

        // Create intermediate position
        List<float> intermediatePositions = new List<float>();
        // Example: lanes at y 0, 2, 4, 6, 8 add midpoints 1, 3, 5, 7, and after sorting give 9
        // positions indexed 0 to 8. The sort is needed because the midpoints are appended after
        // the lanes.
        for (int i = 1; i < _possibleNotePositions.Count; i++)
        {
            intermediatePositions.Add(Mathf.Lerp(_possibleNotePositions[i - 1], _possibleNotePositions[i], 0.5f));
        }

        _possibleNotePositions.AddRange(intermediatePositions); // Add intermediate positions into possible positions
        _possibleNotePositions.Sort();
    }
    
    /// <summary>
    /// Applies one sorting layer name to every listed group and renderer.
    /// </summary>
    public void ChangeSortingGroup(string sortingLayer)
    {
        foreach (SortingGroup sortingGroup in _sortingGroups)
        {
            sortingGroup.sortingLayerName = sortingLayer;
        }
        
        foreach (SpriteRenderer spriteRenderer in _spriteRenderers)
        {
            spriteRenderer.sortingLayerName = sortingLayer;
        }
    }
    
    void Update()
    {
        MoveNotes();
       
        // Judging and fading wait until at least two notes have spawned.
        if (_minigameStarted && _notesSpawned.Count > 1)
        {
            foreach (MusicPrompt notePrompt in _notesSpawned)
            {
                // Letters fade in while between the two fade points and fade out elsewhere,
                // clamped to 0–1.
                if (notePrompt.transform.position.x < _textFadePointRight.position.x && notePrompt.transform.position.x > _textFadePointLeft.position.x)
                {
                    notePrompt._alphaVal += Time.deltaTime * _letterFadeTimeMult;
                }
                else
                {
                    notePrompt._alphaVal -= Time.deltaTime * _letterFadeTimeMult;
                }

                notePrompt._alphaVal = Mathf.Clamp01(notePrompt._alphaVal);

                Color color = notePrompt._keyText.color;
                color.a = notePrompt._alphaVal;
                notePrompt._keyText.color = color;
            }
            
            Color glowColor = _targetGlow.color; //Fade target back to white over time
            // Glow alpha drops by 1 per second, so a full flash fades in one second.
            glowColor.a = Mathf.Clamp01(glowColor.a - Time.deltaTime);
            _targetGlow.color = glowColor;

            // All spawned notes are judged; nothing to do until the next spawn, except ending a
            // finished non-looping partition.
            if (_noteCounter >= _notesSpawned.Count)
            {
                if (!_loopPartition && _partitionNoteIndex >= _usedPartition.Count)
                {
                    StartCoroutine(WaitThenEnd());
                }
                return;
            }
            
            // Only the oldest unjudged note is checked; later notes wait their turn.
            MusicPrompt noteController = _notesSpawned[_noteCounter];
            
            // Hit window: x between the leave target on the left and the enter target on the
            // right.
            if (noteController.transform.position.x >= _leaveTarget.position.x && noteController.transform.position.x <= _enterTarget.position.x)
            {
                if (!noteController._wasInputted)
                {
                    noteController.GetComponent<FX_LightFlare>()._targetOpacity = 1;
                }
                
                if (_startedGameWithKeyboard)
                {
                    // A hit needs the matching direction and a release since the last frame's
                    // check, so holding a direction doesn't hit the next note too.
                    if (HasPressedKeyboardKey(noteController) && _hasReleasedKeyboardKey)
                    {
                        noteController._buttonSprite.color = _successColor;
                        noteController.GetComponent<FX_LightFlare>()._targetOpacity = 0;
                        noteController._wasInputted = true;
                        _goodHitParticles.transform.position = noteController.transform.position; 
                        _goodHitParticles.Play();
                        noteController._buttonSprite.GetComponent<FX_UIBounce>().Bounce();
                        _targetGlow.color = new Color(_targetGlow.color.r,_targetGlow.color.g, _targetGlow.color.b, 1);
                        _targetGlow.GetComponent<FX_UIBounce>().Bounce();
                        _noteCounter++;
                        GameUtil.EventManager.FireEvent(GameEventType.MUSIC_MINIGAME_HIT_RIGHT_NOTE, new MusicNoteEventParams(noteController.noteAudioToPlay));
                    }
                }
                else
                {
                    // GetActionStart is true only on the frame the action is pressed.
                    if (_controller.GetActionStart(noteController.input))
                    {
                        noteController._buttonSprite.color = _successColor;
                        noteController.GetComponent<FX_LightFlare>()._targetOpacity = 0;
                        noteController._wasInputted = true;
                        _goodHitParticles.transform.position = noteController.transform.position; 
                        _goodHitParticles.Play();
                        noteController._buttonSprite.GetComponent<FX_UIBounce>().Bounce();
                        _targetGlow.color = new Color(_targetGlow.color.r,_targetGlow.color.g, _targetGlow.color.b, 1);
                        _targetGlow.GetComponent<FX_UIBounce>().Bounce();
                        _noteCounter++;
                        GameUtil.EventManager.FireEvent(GameEventType.MUSIC_MINIGAME_HIT_RIGHT_NOTE, new MusicNoteEventParams(noteController.noteAudioToPlay));
                    }
                }
            }
            else if ((noteController.transform.position.x > _enterTarget.position.x && ReInput.players.GetPlayer(_controller._playerId).GetAnyButtonDown() 
                      && ReInput.controllers.Mouse.GetLastTimeAnyAxisChanged() == 0 && ReInput.players.GetPlayer(_controller._playerId).controllers.GetLastActiveController().type != ControllerType.Mouse 
                      &&!_cancelInput.GetInputPositive(_controller, true)) || (noteController.transform.position.x < _leaveTarget.position.x)) //if the note passes the leave target without having been inputted then it's considered a failure
            {
                noteController._buttonSprite.color = _failColor;
                
                _badHitParticles.transform.position =  noteController.transform.position;
                _badHitParticles.Play();
                _shake.SetActive(true);
                noteController._buttonSprite.GetComponent<FX_UIBounce>().Bounce();
                noteController.GetComponent<FX_LightFlare>()._targetOpacity = 0;
                noteController._wasInputted = true;
                
                // The miss advances the counter like a hit, so the next note becomes the judged
                // one; the round continues.
                _noteCounter++;

                StartCoroutine(MinigameFailed());
            }
            else
            {
                // Neither in the window nor missed yet, so the flare stays off.
                noteController.GetComponent<FX_LightFlare>()._targetOpacity = 0;
            }

            if (_startedGameWithKeyboard)
            {
                // Recomputed every frame for the current note, so the next frame knows whether the
                // key went back to neutral.
                _hasReleasedKeyboardKey = HasReleasedKeyboardKey(noteController);
            }

            // End check after this frame's judgement: all spawned notes judged and the partition
            // has no beats left.
            if (_noteCounter >= _notesSpawned.Count && !_loopPartition && _partitionNoteIndex >= _usedPartition.Count)
            {
                StartCoroutine(WaitThenEnd());
            }
        }
    }

    /// <summary>
    /// Scrolling is per frame on Time.deltaTime, while spawns follow AudioSettings.dspTime so they
    /// stay in step with the audio clock.
    /// </summary>
    private void MoveNotes()
    {
        if (_minigameStarted)
        {
            // Example: 120 bpm and speed 1 move the chart 2 units per second to the left.
            float beatsPerSec = _bpm / 60;
            _noteChart.transform.position -= new Vector3(beatsPerSec * Time.deltaTime * _speed,0,0);
            
            double time = AudioSettings.dspTime;

            if (time >= _nextNoteTime)
            {
                // The interval is added to the schedule rather than measured from now, so timing
                // doesn't drift; if several beats lapse, one note spawns per frame until it
                // catches up.
                _nextNoteTime += (60f / _bpm);

                if (_spawnRandomPartition)
                {
                    SpawnRandomNote();
                }
                else
                {
                    // The index also advances for NONE beats, which spawn nothing and so act as
                    // rests.
                    if (_partitionNoteIndex < _usedPartition.Count)
                    {
                        SpawnPartitionNote(_partitionNoteIndex);
                        _partitionNoteIndex++;
                    }
                    else
                    {
                        // Without looping, the index stays at Count, which Update reads as the
                        // partition being exhausted.
                        if (_loopPartition)
                        {
                            _partitionNoteIndex = 0;
                        }

                        if (_partitionNoteIndex < _usedPartition.Count)
                        {
                            SpawnPartitionNote(_partitionNoteIndex);
                            _partitionNoteIndex++;
                        }
                    }
                }
            }

            if (time >= _nextBarTime)
            {
                // The template is kept inactive so each clone starts inactive until its rendering
                // layer mask is set up.
                _bar.SetActive(false);
                GameObject noteBar = Instantiate(_bar, new Vector2(_spawnPosition.transform.position.x, _bar.transform.position.y),_bar.transform.rotation, _barHolder);
                RenderingLayerMaskUpdater.SetupFor(noteBar);
                noteBar.SetActive(true);
                _nextBarTime += _barTime;
            }
        }
    }

    IEnumerator WaitThenEnd()
    {
        // Clearing the flag first stops spawning and judging, so Update doesn't start this
        // coroutine again on later frames; the 3 s wait lets the last notes scroll out.
        _minigameStarted = false;
        yield return new WaitForSeconds(3);
        GameUtil.EventManager.FireEvent(GameEventType.MUSIC_MINIGAME_COMPLETE,null);
        StopMiniGame();
    }

    /// <summary>
    /// Raw direction check for keyboard play. Up matches a vertical positive prompt, down matches a
    /// vertical negative one, and only a leftward press matches a horizontal prompt. Returns false
    /// while the mouse is the last active controller.
    /// </summary>
    public bool HasPressedKeyboardKey(MusicPrompt prompt)
    {
        if (ReInput.players.GetPlayer(_controller._playerId).controllers.GetLastActiveController().type == ControllerType.Mouse)
        {
            return false;
        }
        
        bool hasInputtedUp = _controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).y > 0 && prompt.input == InputType.VERTICAL && prompt._isKeyBoardPositiveInput;
        bool hasInputtedLeft = _controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).x < 0 && prompt.input == InputType.HORIZONTAL;
        bool hasInputtedDown = _controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).y < 0 && prompt.input == InputType.VERTICAL && !prompt._isKeyBoardPositiveInput;

        return hasInputtedUp || hasInputtedLeft || hasInputtedDown;
    }
    
    /// <summary>
    /// True when the axis that the prompt listens to reads exactly zero; false while the mouse is
    /// the last active controller.
    /// </summary>
    public bool HasReleasedKeyboardKey(MusicPrompt prompt)
    {
        if (ReInput.players.GetPlayer(_controller._playerId).controllers.GetLastActiveController().type == ControllerType.Mouse)
        {
            return false;
        }
        
        bool hasReleasedUp = _controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).y  == 0 && prompt.input == InputType.VERTICAL && prompt._isKeyBoardPositiveInput;
        bool hasReleasedLeft = _controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).x == 0 && prompt.input == InputType.HORIZONTAL;
        bool hasReleasedDown = _controller.GetRawDirection(InputType.HORIZONTAL, InputType.VERTICAL).y == 0 && prompt.input == InputType.VERTICAL && !prompt._isKeyBoardPositiveInput;

        return hasReleasedUp || hasReleasedLeft || hasReleasedDown;
    }

    private void SpawnPartitionNote(int index)
    {
        // A beat whose input maps to no prompt spawns nothing.
        MusicPrompt noteToSpawn = GetNoteFromInputType(_usedPartition[index].input);
        
        if (noteToSpawn != null)
        {
            // notePosition indexes _possibleNotePositions, so it must be below that list's count
            // (9 with five lane lines).
            MusicPrompt noteController = Instantiate(noteToSpawn, new Vector2(_spawnPosition.transform.position.x, _possibleNotePositions[_usedPartition[index].notePosition]), Quaternion.identity, _notesHolder);
            RenderingLayerMaskUpdater.SetupFor(noteController.gameObject);
            // These fields are set before SetActive(true), so that when the template is inactive
            // the prompt's OnEnable sees keyboard mode and the controller.
            noteController._playerId = _controller._playerId;
            noteController.IsPlayingWithKeyboard = _startedGameWithKeyboard;
            noteController.CurrentlyUsedController = _lastActiveController;
            noteController.noteAudioToPlay = _usedPartition[index].noteToPlay;
            _notesSpawned.Add(noteController);
            noteController.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Maps the three note inputs to their prompt templates; any other input, including NONE, gives
    /// null.
    /// </summary>
    private MusicPrompt GetNoteFromInputType(InputType input)
    {
        if (input == InputType.MUSIC_NOTE_TOP)
        {
            return _topNotePrompt;
        }

        if (input == InputType.MUSIC_NOTE_MID)
        {
            return _midNotePrompt;
        }

        if (input == InputType.MUSIC_NOTE_BOT)
        {
            return _bottomNotePrompt;
        }

        return null;
    }

    void SpawnRandomNote()
    {
        // About 80% of beats spawn a note; the rest are silent.
        if (Random.value > 0.2f)
        {
            int randNoteIndex = Random.Range(0, _possibleNotePositions.Count);
            float yPos = _possibleNotePositions[randNoteIndex];
            MusicPrompt note = null;

            // Needs at least seven positions. With nine, indices 6–8 use the top prompt, 0–2 the
            // bottom prompt and 3–5 the middle prompt.
            if (yPos >= _possibleNotePositions[6])
            {
                note = _topNotePrompt;
            }
            else if (yPos <= _possibleNotePositions[2])
            {
                note = _bottomNotePrompt;
            }
            else
            {
                note = _midNotePrompt;
            }
            
            GameObject noteController = Instantiate(note.gameObject, new Vector2(_spawnPosition.transform.position.x, yPos), Quaternion.identity, _notesHolder);
            RenderingLayerMaskUpdater.SetupFor(noteController);
            _notesSpawned.Add(noteController.GetComponent<MusicPrompt>());
            noteController.SetActive(true);
        }
    }

    /// <summary>
    /// Fires the failed event and flashes the target in the fail color for 0.2 s; it doesn't end
    /// the round.
    /// </summary>
    IEnumerator MinigameFailed()
    {
        GameUtil.EventManager.FireEvent(GameEventType.MUSIC_MINIGAME_FAILED, null);
        _target.color = _failColor;
        yield return new WaitForSeconds(0.2f);
        _target.color = _originalTargetColor;
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Reverse of maskReveal: shrinks the mask along the same curve as time runs from 1 down to 0.
    /// </summary>
    IEnumerator MaskEndAnimation()
    {
        float enterLerpTime = 1;

        while (enterLerpTime > 0)
        {
            enterLerpTime -= Time.deltaTime;
            _mask.localScale = new Vector3(_maskGrowCurve.Evaluate(enterLerpTime), _mask.localScale.y, 1);

            yield return null;
        }
    }

    public void StopMiniGame()
    {
        StartCoroutine(MaskEndAnimation());
        StopAllCoroutines();
        MiniGameStopped.Invoke();
        // Only active children are destroyed, so inactive templates in the holders survive for the
        // next round.
        foreach (Transform note in _notesHolder)
        {
            if (note.gameObject.activeSelf)
            {
                Destroy(note.gameObject);
            }
        }
        
        foreach (Transform bar in _barHolder)
        {
            if (bar.gameObject.activeSelf)
            {
                Destroy(bar.gameObject);
            }
        }
        
        gameObject.SetActive(false);
        // Restores the chart to the position recorded in InitValues.
        _noteChart.transform.position = _chartInitialPosition;
        _minigameStarted = false;
    }

    /// <summary>
    /// Audio-clock times for the next note slot and next bar, advanced by fixed intervals in
    /// MoveNotes.
    /// </summary>
    private double _nextNoteTime;
    private double _nextBarTime;
    /// <summary>
    /// Next beat to read from _usedPartition.
    /// </summary>
    private int _partitionNoteIndex;
}
