/*
 * Runs the butterfly memory sequence through three states. In idle, butterflies sit on random idle
 * targets. In ball, they gather on ball targets with the flare shown. In memory, they take the
 * targets for one memory and that memory's object is shown. _memoryIndexToShow selects both the
 * target list in _memoryTargets and the object in _memoryObjects, so the two lists must line up by
 * index. TurnOn brings everything in one frame later and drops to idle, while TurnOff hides the
 * flare, memory objects and alpha before disabling each butterfly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ListExtensions.Sampling;

public class FX_ButterflyMemoryController : MonoBehaviour
{
    int _memoryIndexToShow;

    public GameObject _butterflyContainer;
    public GameObject _idleTargetsContainer;
    public GameObject _ballTargetsContainer;
    public List<GameObject> _memoryTargetsContainers;

    public List<FX_ButterflyTarget> _idleTargets;
    public List<FX_ButterflyTarget> _ballTargets;
    /// <summary>
    /// Built in Awake with one list per entry of _memoryTargetsContainers, in the same order, so
    /// index i matches container i.
    /// </summary>
    public List<List<FX_ButterflyTarget>> _memoryTargets;
    //garbage list for sampling free targets
    List<FX_ButterflyTarget> _tempFree;

    public List<FX_MemoryButterfly> _butterflies;

    public List<GameObject> _memoryObjects;

    int stage;

    public Color _idleStateGlowColor;
    public Color _ballStateGlowColor;
    public Color _memoryStateGlowColor;

    public Color _pinkStateParticleColor;
    public Color _yellowStateParticleColor;

    public FX_LightFlare _ballFlare;
    public ParticleSystem _ballParticles;

    ParticleSystem.MainModule _butterflyParticleMain;
    ParticleSystem.MinMaxGradient _butterflyColorGradient;

    void Awake()
    {
        _tempFree = new List<FX_ButterflyTarget>(64);

        // Includes inactive butterflies so TurnOn can activate ones that start disabled.
        _butterflies = new List<FX_MemoryButterfly>(_butterflyContainer.GetComponentsInChildren<FX_MemoryButterfly>(true));
        _idleTargets = new List<FX_ButterflyTarget>(_idleTargetsContainer.GetComponentsInChildren<FX_ButterflyTarget>());
        _ballTargets = new List<FX_ButterflyTarget>(_ballTargetsContainer.GetComponentsInChildren<FX_ButterflyTarget>());
        _memoryTargets = new List<List<FX_ButterflyTarget>>();
        foreach (GameObject g in _memoryTargetsContainers)
        {
            _memoryTargets.Add(new List<FX_ButterflyTarget>(g.GetComponentsInChildren<FX_ButterflyTarget>()));
        }
    }

    public IEnumerator TurnOn()
    {
        // Waits one frame before making the butterflies visible and entering idle.
        yield return null;
        SetColorAlphaMult(1f);
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.gameObject.SetActive(true);
        }
        EnterIdleState();
    }

    public void TurnOnWithDelay()
    {
        StartCoroutine(TurnOn());
    }

    public void TurnOff()
    {
        // Each butterfly's coroutines are stopped before its delayed disable starts with 4, so
        // earlier target assignments do not continue.
        _ballFlare._targetOpacity = 0f;
        DisableMemoryObjects();
        SetColorAlphaMult(0f);
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.StopAllCoroutines();
            butterfly.StartCoroutine(butterfly.DisableAfterDelay(4f));
        }
    }
    
    public void EnterIdleState()
    {
        // Idle resets the memory index to 0, so the next EnterMemoryState starts from the first
        // memory.
        DisableMemoryObjects();
        SetMemoryTarget(0);
        AssignIdleTargets();
        SetGoalColor(_idleStateGlowColor);
        SetParticleColor(_pinkStateParticleColor);
    }

    public void EnterMemoryState()
    {
        // Uses whatever memory index is current. It hides the ball flare, plays the ball
        // particles, then shows only the selected memory object.
        _ballFlare._targetOpacity = 0f;
        _ballParticles.Play();
        AssignMemoryTargets();
        SetGoalColor(_memoryStateGlowColor);
        SetParticleColor(_yellowStateParticleColor);
        EnableMemoryObject();
    }

    public void EnterBallState()
    {
        AssignBallTargets();
        SetGoalColor(_ballStateGlowColor);
        SetParticleColor(_yellowStateParticleColor);
        _ballFlare._targetOpacity = 1f;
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
            // Same write-through pattern as in the group: the cached gradient copies each system's
            // current mode, then takes the new color.
            _butterflyParticleMain = butterfly._sparkleParticles.main;
            _butterflyColorGradient.mode = _butterflyParticleMain.startColor.mode;
            _butterflyColorGradient.color = c;
            _butterflyParticleMain.startColor = _butterflyColorGradient;
        }
    }

    public void SeekIdleTarget()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // The Seek methods only redirect each butterfly to a target it already holds; no new
            // targets are picked.
            butterfly._seekTarget = butterfly._idleTarget;
        }
    }

    public void AssignIdleTargets()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.StopAllCoroutines();
            butterfly.StartCoroutine(butterfly.AssignTarget(GetRandomUnoccupiedTarget(_idleTargets)));
        }
    }
    public void AssignBallTargets()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.StopAllCoroutines();
            butterfly.StartCoroutine(butterfly.AssignTarget(GetRandomUnoccupiedTarget(_ballTargets)));
        }
    }
    public void AssignMemoryTargets()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.StopAllCoroutines();
            // Every butterfly draws from the current memory's target list, so the index must be
            // valid for _memoryTargets.
            butterfly.StartCoroutine(butterfly.AssignTarget(GetRandomUnoccupiedTarget(_memoryTargets[_memoryIndexToShow])));
        }
    }
    public void UnassignMemoryTargets()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly.UnassignTarget();
        }
    }

    public void SeekBallTarget()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            butterfly._seekTarget = butterfly._ballTarget;
        }
    }

    //Memory showing api
    public void ShowNextMemory()
    {
        // UnassignTarget runs on each butterfly before new targets are drawn. At the last memory
        // the index stays put, so the same memory is shown again with freshly drawn targets.
        IncrementMemoryTarget();
        EnableMemoryObject();
        UnassignMemoryTargets();
        AssignMemoryTargets();
    }
    
    public void ShowPreviousMemory()
    {
        // Only the index and the visible object change; butterflies keep their current targets.
        DecrementMemoryTarget();
        EnableMemoryObject();
    }

    public void IncrementMemoryTarget()
    {
        // Clamped to the last memory object: with 3 objects, index 2 stays 2.
        _memoryIndexToShow = Mathf.Min(_memoryIndexToShow + 1, _memoryObjects.Count - 1);
    }

    public void DecrementMemoryTarget()
    {
        // Never goes below 0.
        _memoryIndexToShow = Mathf.Max(_memoryIndexToShow - 1, 0);
    }

    public void SetMemoryTarget(int index)
    {
        // No clamping here; callers must pass an index valid for both memory lists.
        _memoryIndexToShow = index;
    }

    public void SeekMemoryTarget()
    {
        foreach (FX_MemoryButterfly butterfly in _butterflies)
        {
            // Clamped against each butterfly's own list, so index 4 with 3 entries seeks entry 2.
            butterfly._seekTarget = butterfly._memoryTargets[Mathf.Clamp(_memoryIndexToShow, 0 , butterfly._memoryTargets.Count -1)];
        }
    }

    public void EnableMemoryObject()
    {
        // All objects are hidden first, so the selected one ends up active.
        foreach (GameObject g in _memoryObjects)
        {
            g.SetActive(false);
        }
        _memoryObjects[_memoryIndexToShow].SetActive(true);
    }

    public void DisableMemoryObjects()
    {
        foreach (GameObject g in _memoryObjects)
        {
            g.SetActive(false);
        }
    }

    //this is garbage memory-wise for the garbage collector. Should be fine to call occasionally.
    public FX_ButterflyTarget GetRandomUnoccupiedTarget(List<FX_ButterflyTarget> targetGroup)
    {
        // Picks among unoccupied targets, or from the whole group when none are free.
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
}
