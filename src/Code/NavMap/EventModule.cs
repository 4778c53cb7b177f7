/*
 * Runs one module of a nav event: optional parallax registration, a start delay and start
 * sequence, and a stop sequence that marks completion. StartModule registers a parallax module
 * offset from the boat and launches the start coroutine. StopModule cancels any pending start and
 * runs the stop coroutine, which removes the parallax module at its end. As an additional loader,
 * the module reports loading as unfinished until its start sequence ends.
 */
using UnityEngine;
using System.Collections;

public class EventModule : MonoBehaviour, IAdditionalLoader
{
    public float _startDelay;
    public float _unitsOffset;

    [SerializeField] private ParallaxObject _parallaxObject;
    [SerializeField] private PlaySequence _startSequence;
    [SerializeField] private PlaySequence _stopSequence;

    private Coroutine _startCouroutine;
    private Coroutine _stopCoroutine;
    private bool _isComplete;
    private NavEvent _ownerEvent;
    private bool _isInitializing;
    private ParallaxManager.ParallaxModule _parallaxModule;

    public void StartModule(NavEvent ownerEvent)
    {
        if (_parallaxObject)
        {
            if (GameUtil.BoatMovementManager)
            {
                float unitDistance = GameUtil.BoatMovementManager.TransformUnitsIntoProgress(GameUtil.BoatManager.CurrentBoat.GetBoatPosition(_eventCenter).x);
                // The summed offset is divided by _movementLength. For example, _unitsOffset 2, a
                // boat value of 3 and a length of 50 give (2+3)/50 = 0.1. A zero or negative
                // length gives no offset.
                float offset = GameUtil.BoatMovementManager._movementLength > 0 ? (_unitsOffset + unitDistance)/GameUtil.BoatMovementManager._movementLength : 0;
                _parallaxModule  = new ParallaxManager.ParallaxModule(_parallaxObject, GameUtil.BoatMovementManager.progress + offset, GameUtil.BoatMovementManager.progress);
            }
            else
            {
                _parallaxModule = new ParallaxManager.ParallaxModule(_parallaxObject, 0.0f, 0.0f);
            }
            GameUtil.ParallaxManager._parallaxModules.Add(_parallaxModule);
        }
        _ownerEvent = ownerEvent;
        // The start coroutine runs only if neither coroutine exists. Because _stopCoroutine is
        // never cleared, a stopped module does not start again.
        if (_startCouroutine == null && _stopCoroutine == null)
        {
            _startCouroutine = StartCoroutine(EventStartCoroutine());
        }
    }

    public void StopModule()
    {
        if (_stopCoroutine == null)
        {
            _stopCoroutine = StartCoroutine(EventStopCoroutine());
        }
        if (_startCouroutine != null)
        {
            StopCoroutine(_startCouroutine);
            _startCouroutine = null;
            _isInitializing = false;
        }
    }

    public void StopOwnerNavEvent()
    {
        if (_ownerEvent)
        {
            _ownerEvent.EndEvent();
        }
    }

    private IEnumerator EventStartCoroutine()
    {
        _isInitializing = true;
        // During loading, the delay is skipped and the module registers as an additional loader
        // instead.
        if (!LevelTransitioner.GetInstance().isLoading)
        {
            yield return new WaitForSeconds(_startDelay);
        }
        else
        {
            LevelTransitioner.GetInstance().AddAdditionalLoader(this);
        }
        if (_startSequence != null)
        {
            _startSequence.gameObject.SetActive(true);
            yield return new WaitForPlaySequenceEnd(_startSequence);
        }
        _isInitializing = false;
    }

    private IEnumerator EventStopCoroutine()
    {
        if (_startSequence != null)
        {
            _startSequence.gameObject.SetActive(false);
        }
        if (_stopSequence != null)
        {
            _stopSequence.gameObject.gameObject.SetActive(true);
            yield return new WaitForPlaySequenceEnd(_stopSequence);
        }
        _isComplete = true;
        if (_parallaxModule != null)
        {
            GameUtil.ParallaxManager._parallaxModules.Remove(_parallaxModule);
            _parallaxModule = null;
        }
    }

    public bool IsAdditionalLoadingDone()
    {
        // Done when not initializing. The gameObject == null test uses Unity's overloaded
        // equality, so it is also true for a destroyed object.
        return !_isInitializing || gameObject == null; 
    }

    public bool isComplete
    {
        get
        {
            return _isComplete;
        }
    }

    /// <summary>
    /// Boat point used when measuring the parallax offset in StartModule.
    /// </summary>
    public BoatPositionType _eventCenter = BoatPositionType.MIDDLE;
}
