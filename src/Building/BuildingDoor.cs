/*
 * Drives a door by activating PlaySequence objects for opening, closing, locking and unlocking,
 * and turns each sequence's completion into a matching public event. Open and close requests
 * either start their sequence or raise the event at once when the sequence is missing or the door
 * is already in that state. The first open of a locked door can play the unlock sequence instead
 * of the open one. Whether that has already happened is the only state saved, through LockState.
 */
using System;
using UnityEngine;

public class BuildingDoor : SerializableObject
{
    [Serializable]
    public struct LockState
    {
        public bool _hasBeenUnlocked;
    }

    [SerializeField]
    PlaySequence _openSequence;
    [SerializeField]
    PlaySequence _closeSequence;
    [SerializeField]
    PlaySequence _lockedSequence;
    [SerializeField]
    PlaySequence _unlockSequence;
    public Animator _doorUnlockAnimator;

    /// <summary>
    /// When false, a new save marks the door as already unlocked, so OpenDoor never plays the
    /// unlock sequence.
    /// </summary>
    public bool _playUnlockSequenceOnFirstOpen;
    LockState _lockState;

    /// <summary>
    /// Runtime state only; neither flag is serialized.
    /// </summary>
    bool _isClosed = true;
    bool _isLocked = true;
    public event Action DoorOpened;
    public event Action DoorClosed;
    public event Action DoorLocked;
    public event Action DoorUnlocked;

    public bool IsLocked
    {
        get { return _isLocked; }
        set { _isLocked = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Add additional interaction keys
        InputInteraction[] inputInteractions = GetComponentsInChildren<InputInteraction>();
        // Child interactions started by INTERACT also accept INTERACT_OPEN_DOOR.
        foreach (InputInteraction input in inputInteractions)
        {
            if (input._startInteractionInput == InputType.INTERACT)
            {
                input._alternativeStartInteractionInputs.Add(InputType.INTERACT_OPEN_DOOR);
            }
        }

        // Each sequence is optional; missing ones are skipped here and guarded again where they
        // are played.
        if (_openSequence)
        {
            _openSequence.SequenceCompleted += OnOpenSequenceCompletedCallback;
        }
        if (_closeSequence)
        {
            _closeSequence.SequenceCompleted += OnCloseSequenceCompletedCallback;
        }
        if (_lockedSequence)
        {
            _lockedSequence.SequenceCompleted += OnLockedSequenceCompletedCallback;
        }
        if (_unlockSequence)
        {
            _unlockSequence.SequenceCompleted += OnUnlockedSequenceCompletedCallback;
        }
    }

    void OnOpenSequenceCompletedCallback(PlaySequence seq)
    {
        DoorOpened?.Invoke();
    }

    void OnCloseSequenceCompletedCallback(PlaySequence seq)
    {
        DoorClosed?.Invoke();
    }

    void OnLockedSequenceCompletedCallback(PlaySequence seq)
    {
        // _isLocked only changes when something listens to DoorLocked.
        if (DoorLocked != null)
        {
            _isLocked = true;
            DoorLocked();
        }
    }

    void OnUnlockedSequenceCompletedCallback(PlaySequence seq)
    {
        // _isLocked only changes when something listens to DoorUnlocked.
        if (DoorUnlocked != null)
        {
            _isLocked = false;
            DoorUnlocked();
        }
    }

    public void OpenDoor()
    {
        // On the first open of a locked door this plays the unlock sequence instead of opening,
        // clears the lock at once and raises no DoorOpened. Later opens take the normal path.
        if (_unlockSequence && _isLocked && !_lockState._hasBeenUnlocked)
        {
            _unlockSequence.gameObject.SetActive(true);
            _lockState._hasBeenUnlocked = true;
            _isLocked = false;
        }
        else if (_openSequence && _isClosed)
        {
            _openSequence.gameObject.SetActive(true);
        }
        else
        {
            // Already open, or no open sequence: report the door as opened right away.
            OnOpenSequenceCompletedCallback(null);
        }

        // Set in every branch, including the unlock branch.
        _isClosed = false;
    }

    public void CloseDoor()
    {
        if (_closeSequence && !_isClosed)
        {
            _closeSequence.gameObject.SetActive(true);
        }
        else
        {
            // Already closed, or no close sequence: report the door as closed right away.
            OnCloseSequenceCompletedCallback(null);
        }

        _isClosed = true;
    }

    public void PlayLockedSequence()
    {
        if (_lockedSequence)
        {
            _lockedSequence.gameObject.SetActive(true);
        }
    }

    public void PlayUnlockSequence()
    {
        if (_unlockSequence)
        {
            _unlockSequence.gameObject.SetActive(true);
        }
    }

    public void SetAnimatorUnlocked(bool isUnlocked)
    {
        _doorUnlockAnimator.SetBool("IsDoorUnlocked", isUnlocked);

    }

    /// <summary>
    /// Only LockState is persisted; open and locked flags restart from their defaults.
    /// </summary>
    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_lockState);
    }

    public override void Deserialize(byte[] data)
    {
        _lockState = DataSerializer.Deserialize<LockState>(data);
    }

    public override void NewSerializable()
    {
        _lockState = new LockState();
        if (_playUnlockSequenceOnFirstOpen)
        {
            _lockState._hasBeenUnlocked = false;
        }
        else
        {
            _lockState._hasBeenUnlocked = true;
        }
    }
}
