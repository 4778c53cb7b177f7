/*
 * Drives a group of butterfly effects from one component. Awake collects the butterflies and idle
 * targets. Start either chains the butterflies into a follow-the-leader line or sends each to a
 * random idle target, then applies the pink colors. While _turnYellowOnInteractOverlap is set,
 * Update polls what the player and the cat are touching and swaps between the pink and yellow
 * colors as the linked interaction becomes reachable or not. The remaining public methods push one
 * setting to every butterfly at once: colors, alpha, scattering, fading, or restoring saved
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;
using ListExtensions.Sampling;

public class FX_ButterflyGroup : MonoBehaviour
{
    public GameObject _butterflyContainer;
    public GameObject _idleTargetsContainer;

    public List<FX_ButterflyTarget> _idleTargets;

    public Color _pinkStateGlowColor;
    public Color _yellowStateGlowColor;

    public Color _pinkStateParticleColor;
    public Color _yellowStateParticleColor;

    /// <summary>
    /// Scratch buffer reused by GetRandomUnoccupiedTarget; its contents are overwritten on every
    /// call.
    /// </summary>
    List<FX_ButterflyTarget> _tempFree;
    List<FX_MemoryButterfly> _butterflies;

    ParticleSystem.MainModule _butterflyParticleMain;
    ParticleSystem.MinMaxGradient _butterflyColorGradient;

    public bool _turnYellowOnInteractOverlap;
    public Interaction _interaction;
    public Collider2D _interactionCollider;
    /// <summary>
    /// Records which color set is applied, so Update calls SetYellow or SetPink only when the state
    /// changes rather than every frame.
    /// </summary>
    bool _interactColorChangeFlag = false;
    public int _numCollidersOverlapped;
    int _numCollidersOverlappedCat;

    /// <summary>
    /// Fixed buffers of 20 that the physics query fills each frame; only the first entries, up to
    /// the returned count, are read.
    /// </summary>
    Collider2D[] _currentlyTouching;
    Collider2D[] _currentlyTouchingCat;

    public bool _leaderMode = false;

    void Awake()
    {
        _tempFree = new List<FX_ButterflyTarget>(64);

        _currentlyTouching = new Collider2D[20];
        _currentlyTouchingCat = new Collider2D[20];

        // Passing true includes inactive butterflies, so ones that start disabled are still
        // controlled. Target lookup has no such argument and finds only active targets; when no
        // container is set, the list assigned in the Inspector is kept.
        _butterflies = new List<FX_MemoryButterfly>(_butterflyContainer.GetComponentsInChildren<FX_MemoryButterfly>(true));
        if (_idleTargetsContainer != null)
        {
            _idleTargets = new List<FX_ButterflyTarget>(_idleTargetsContainer.GetComponentsInChildren<FX_ButterflyTarget>());
        }
    }

    void Start()
    {
        if (_leaderMode)
        {
            LinkButterflies();
        }
        else
        {
            AssignIdleTargets();
        }

        // The change flag starts false, so pink matches the state Update assumes at first.
        SetPink();

        if (_interaction != null) {
            // Update compares the touched colliders against this collider.
            _interactionCollider = _interaction.GetComponent<Collider2D> ();
        }
    }

    /// <summary>
    /// Each butterfly after the first seeks the one before it: with three, index 1 follows 0 and 2
    /// follows 1, while 0 keeps its own seek target.
    /// </summary>
    void LinkButterflies() {
        for (int i = 0; i < _butterflies.Count; i++) {
            if (i >= 1) {
                _butterflies[i]._seekTarget = _butterflies[i - 1].transform;
            }
        }
    }

    void Update()
    {
        if (_turnYellowOnInteractOverlap) {
            // The group counts as touched when either character overlaps the interaction collider
            // and the interaction is accessible to that same character.
            _numCollidersOverlapped = GameUtil.PlayerCharacter._behaviourManager.physicsManager.GetCurrentlyTouchingColliders(LayerType.INTERACTABLE, true, _currentlyTouching);
            _numCollidersOverlappedCat = GameUtil.CatCharacter._behaviourManager.physicsManager.GetCurrentlyTouchingColliders(LayerType.INTERACTABLE, true, _currentlyTouchingCat);

            bool isTouchingPlayer = false;
            bool isTouchingCat = false;
            for (int i = 0; i < _numCollidersOverlapped; i++) {
                if (_currentlyTouching [i] == _interactionCollider) {
                    isTouchingPlayer = true;
                }
            }

            for (int i = 0; i < _numCollidersOverlappedCat; i++) {
                if (_currentlyTouchingCat [i] == _interactionCollider) {
                    isTouchingCat = true;
                }
            }

            if ((isTouchingPlayer && _interaction.AccessibleTo(GameUtil.PlayerCharacter)) || (isTouchingCat && _interaction.AccessibleTo(GameUtil.CatCharacter))) {
                if (!_interactColorChangeFlag) {
                    _interactColorChangeFlag = true;
                    SetYellow ();
                }
            } else {
                if (_interactColorChangeFlag) {
                    _interactColorChangeFlag = false;
                    SetPink ();
                }
            }
        }

    }

    public void SetPink()
    {
        SetGoalColor(_pinkStateGlowColor);
        SetParticleColor(_pinkStateParticleColor);
    }

    public void SetYellow()
    {
        SetGoalColor(_yellowStateGlowColor);
        SetParticleColor(_yellowStateParticleColor);
    }

    public void SetGoalColor(Color c)
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly._colorGoal = c;
        }
    }

    public void SetColorAlphaMult(float f)
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly._colorAlphaMult = f;
        }
    }

    public void SetParticleColor(Color c)
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // The main module writes through to the particle system, so assigning startColor below
            // changes it. The cached gradient takes the system's current mode before its color is
            // set.
            _butterflyParticleMain = butterfly._sparkleParticles.main;
            _butterflyColorGradient.mode = _butterflyParticleMain.startColor.mode;
            _butterflyColorGradient.color = c;
            _butterflyParticleMain.startColor = _butterflyColorGradient;
        }
    }

    public void AssignIdleTargets()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // Coroutines are stopped first so an earlier target assignment does not keep running
            // alongside the new one.
            butterfly.StopAllCoroutines();
            butterfly.StartCoroutine(butterfly.AssignTarget(GetRandomUnoccupiedTarget(_idleTargets)));
        }
    }

    //this is garbage memory-wise for the garbage collector. Should be fine to call occasionally.
    public FX_ButterflyTarget GetRandomUnoccupiedTarget(List<FX_ButterflyTarget> targetGroup)
    {
        // Unoccupied targets are gathered and one is picked from them; when every target is
        // occupied, the pick comes from the whole group instead.
        _tempFree.Clear();
        for (int i = 0; i < targetGroup.Count; i++)
        {
            if (!targetGroup[i]._isOccupied)
            {
                _tempFree.Add(targetGroup[i]);
            }
        }
        if (_tempFree.Count > 0)
        {
            return _tempFree.LinearSample();
        }
        else
        {
            return targetGroup.LinearSample();
        }
    }

    public void Scatter()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // Position and seek target are saved so DebugReturn can put each butterfly back. It
            // then flies along a random direction of length at most 1 at acceleration 5, and gets
            // fresh coroutines with arguments 2, 0 and 10.
            butterfly._debugSavePos = butterfly.transform.position;
            butterfly._debugSaveSeekTarget = butterfly._seekTarget;
            butterfly._flyInDirection = true;
            butterfly._seekTarget = null;
            butterfly._flyDirection = Random.insideUnitCircle;
            butterfly._accelRate = 5f;
            butterfly.StopAllCoroutines();
            butterfly.StartCoroutine(butterfly.SetColorAlphaMultAfterDelay(2f, 0f));
            butterfly.StartCoroutine(butterfly.DisableAfterDelay(10f));
        }
    }

    public void FadeOut()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // Saves the same restore state as Scatter but leaves movement unchanged, starting the
            // alpha coroutine with 0, 0 and the disable coroutine with 5.
            butterfly._debugSavePos = butterfly.transform.position;
            butterfly._debugSaveSeekTarget = butterfly._seekTarget;
            butterfly.StopAllCoroutines();
            butterfly.StartCoroutine(butterfly.SetColorAlphaMultAfterDelay(0f, 0f));
            butterfly.StartCoroutine(butterfly.DisableAfterDelay(5f));
        }
    }

    public void DebugReturn()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // Reverses Scatter or FadeOut from the saved fields: reactivates the object, clears
            // velocity and direction mode, and restores the saved seek target.
            butterfly.StopAllCoroutines();
            butterfly.gameObject.SetActive(true);
            butterfly.transform.position = butterfly._debugSavePos;
            butterfly._flyInDirection = false;
            butterfly._flyVel = Vector2.zero;
            butterfly._seekTarget = butterfly._debugSaveSeekTarget;
        }
    }

    public void ActivateAllButterflies()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.gameObject.SetActive(true);
        }
    }

    public void StopCoroutinesOnAllButterflies()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.StopAllCoroutines();
        }
    }
}
