/*
 * Runs the loom station. A trade through TradeHandler puts fiber or thread into the thread basket,
 * and committing it starts a timing game with a needle and a zone. BeginGameplay reads the
 * LoomMinigameData of the basket's first item, sizes and places the zone, then starts
 * GameplayLoop. GameplayLoop waits for the push input, slides the needle along the track and
 * scores each cut by how close the needle is to the zone centre. After cyclesPerThread in-zone
 * cuts in a row, the averaged accuracy picks a yield, items spawn and the required quantity leaves
 * the basket. OnInteractionEnd restores the sorting layer, removes the trade handlers and stops
 * the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoomMinigame : InteractionResponse
{
    [System.Serializable]
    public struct Parameters
    {
        [Tooltip("The input that performs a cut")]
        public ConfigurableInput cutInput;
        [Tooltip("The input that pushes the loom")]
        public ConfigurableInput pushInput;
        [Tooltip("Cancels the interaction")]
        public ConfigurableInput cancelInput;

        [Tooltip("The y value of the needle relative to it's base position over time")]
        public AnimationCurve needlePokeMotion;

        [Tooltip("The speed at which the needle returns to it's starting position")]
        public float needleReturnSpeed;

        [Tooltip("Number of attempts allowed by consuming one thread.")]
        public int cyclesPerThread;

        public string whileTradingAnimation;

        [Tooltip("The animation for pulling out the needle")]
        public string loomIntroAnimationName;

        [Tooltip("The animation for moving the needle")]
        public string loomDynamicAnimationName;

        [Tooltip("The attach point on the everlight for ")]
        public string attachPointName;

        public LocalizedString fiberCommitName;
        public LocalizedString threadCommitName;
    }

    [System.Serializable]
    public struct Components
    {
        public Inventory threadBasket;

        public Transform zoneIndicator;
        public SpriteRenderer zoneIndicatorLeft;
        public SpriteRenderer zoneIndicatorRight;
        public List<SpriteRenderer> scaleWithLeftZoneIndicator;
        public List<SpriteRenderer> scaleWithRightZoneIndiciator;
        public SpriteRenderer needleTrack;
        public Transform needle;

        public ItemSpawner spawner;
        
        public TradeHandler tradeHandler;

        public LineRendererTransformAttachment threadAttacher;

        public BaseItemFilter postUpgradeFilter;

        public FX_LoomVFXController _loomVFX;
    }

    [System.Serializable]
    public struct Toggles
    {
        public List<GameObject> enabledWhileWithinZone;
        public List<GameObject> enabledWhileInUse;
        public List<GameObject> enabledWhileInMostAccurateYield;
    }

    public Parameters _parameters;
    public Components _components;
    public Toggles _toggles;

    /// <summary>
    /// Handle to the running GameplayLoop. While it is non-null, BeginGameplay will not start a
    /// second loop.
    /// </summary>
    private Coroutine _needleCoroutine = null;
    
    /// <summary>
    /// Needle endpoints in world space, set in BeginGameplay from the track's bounds. Start is the
    /// track's right edge and end is its left edge, so each pass moves the needle toward negative
    /// x.
    /// </summary>
    private Vector3 _needleStartPosition = Vector3.zero;
    private Vector3 _needleEndPosition = Vector3.zero;

    /// <summary>
    /// Largest accuracy among the current data's yield breakpoints. A pass at or above it counts as
    /// the most accurate yield for the toggles and the VFX.
    /// </summary>
    private float _highestAccuracy = 0.0f;

    /// <summary>
    /// True once resources are committed. Before that, closing the trade ends the interaction and
    /// the cancel input is ignored.
    /// </summary>
    private bool _commited = false;

    private tk2dSpriteAnimationClip _introClip = null;
    private tk2dSpriteAnimationClip _dynamicClip = null;

    private string _originalLayer = null;

    private LoomMinigameData _currentData = null;

    private bool _isUpgraded = false;

    /// <summary>
    /// Snapshot of the trade filters taken before the first upgrade, restored by RemoveUpgrade.
    /// </summary>
    private List<BaseItemFilter> _beforeUpgradeFilters = null;

    private Renderer _everlightRenderer = null; // This is a cached reference because upgrades to everlight will turn the everlight off before calling OnInteractionEnd

    /// <summary>
    /// Swaps the trade filters for the single post-upgrade filter. The Contains check makes repeat
    /// calls do nothing. The snapshot is taken only once, so after several upgrade and remove
    /// cycles RemoveUpgrade still restores the original filters rather than the upgraded list.
    /// </summary>
    public void UpgradeLoom()
    {
        if (!_components.tradeHandler._filters.Contains(_components.postUpgradeFilter))
        {
            if (_beforeUpgradeFilters == null)
            {
                _beforeUpgradeFilters = new List<BaseItemFilter>(_components.tradeHandler._filters);
            }

            _components.tradeHandler._filters = new List<BaseItemFilter>() { _components.postUpgradeFilter };
            _isUpgraded = true;
        }
    }

    /// <summary>
    /// Restores a copy of the snapshot and keeps the snapshot itself for later upgrades. If the
    /// loom was never upgraded, the filters are left as they are.
    /// </summary>
    public void RemoveUpgrade()
    {
        if (_beforeUpgradeFilters != null)
        {
            _components.tradeHandler._filters = new List<BaseItemFilter>(_beforeUpgradeFilters);
        }

        _isUpgraded = false;
    }

    /// <summary>
    /// Cancels any open trade so the trade does not outlive the disabled loom.
    /// </summary>
    protected override void OnDisable()
    {
        _components.tradeHandler.CancelTrade();
        base.OnDisable();
    }

    protected override void OnInteractionStart()
    {
        if(!string.IsNullOrEmpty(_parameters.whileTradingAnimation))
        {
            interactingCharacter._animator.Play(_parameters.whileTradingAnimation);
        }

        // Caches the renderer and its sorting layer now, because BeginGameplay moves the everlight
        // to another layer and OnInteractionEnd puts it back from _originalLayer.
        _everlightRenderer = interactingCharacter._everlight.GetComponent<Renderer>();
        _originalLayer = _everlightRenderer.sortingLayerName;

        _introClip = interactingCharacter._animator.GetClipByName(_parameters.loomIntroAnimationName);
        _dynamicClip = interactingCharacter._animator.GetClipByName(_parameters.loomDynamicAnimationName);

        // Both clips are needed later: the intro is awaited, and the dynamic clip's frames are set
        // by hand from the needle's progress. Without either one, the interaction ends before any
        // trade handlers are attached.
        if(_introClip == null || _dynamicClip == null)
        {
            InteractEnd();
            return;
        }

        // Reset so that a trade closed before committing ends this interaction through
        // OnTradeEnded.
        _commited = false;

        _components.tradeHandler.TradeCommited += BeginGameplay;
        _components.tradeHandler.TradeEnded += OnTradeEnded;
        _components.tradeHandler.TransactionSucceeded += OnItemSubmitted;

        _components.tradeHandler.BeginTrade(interactingCharacter, _components.threadBasket);
    }

    protected override void OnInteractionEnd()
    {
        // Falls back to a fresh lookup if the cached renderer is missing.
        if(_everlightRenderer == null)
        {
            _everlightRenderer = interactingCharacter._everlight.GetComponent<Renderer>();
        }

        // Ensure detachment 
        _components.threadAttacher.followTransform = _components.needle;

        _everlightRenderer.sortingLayerName = _originalLayer;

        // Removes the handlers added at interaction start, so a later interaction does not receive
        // this one's trade events twice.
        _components.tradeHandler.TradeCommited -= BeginGameplay;
        _components.tradeHandler.TradeEnded -= OnTradeEnded;

        interactingCharacter._animator.Resume();

        // Stops GameplayLoop along with the MoveZonePosition and NeedleReturn coroutines it
        // started. Clearing the handle lets the next commit start a fresh loop.
        StopAllCoroutines();

        _needleCoroutine = null;
    }

    /// <summary>
    /// Sets the trade's commit label from what was put into the basket, judging only the first
    /// committed item. Fiber is checked before thread, so an item with both properties gets the
    /// fiber label.
    /// </summary>
    private void OnItemSubmitted(Inventory.Transaction transaction)
    {
        if(transaction.destinationInventory == _components.threadBasket)
        {
            if(transaction.GetCommitedItems()[0].Item.properties.Contains(ItemProperty.FIBER))
            {
                _components.tradeHandler.OverrideCommitText(_parameters.fiberCommitName);
            }
            else if (transaction.GetCommitedItems()[0].Item.properties.Contains(ItemProperty.THREAD))
            {
                _components.tradeHandler.OverrideCommitText(_parameters.threadCommitName);
            }
        }
    }

    // Called when the player closes the trade UI
    private void OnTradeEnded()
    {
        // Once resources are committed, the trade closing is expected and gameplay continues.
        // Before that, it means the player backed out.
        if(_commited == false)
        {
            InteractEnd();
        }
    }

    // Called when the player commits resources
    private void BeginGameplay()
    {
        if(_everlightRenderer == null)
        {
            _everlightRenderer = interactingCharacter._everlight.GetComponent<Renderer>();
        }

        // Draws the everlight on the "Midground_Front" sorting layer during play. The original
        // layer was saved at interaction start.
        _everlightRenderer.sortingLayerName = "Midground_Front";
        _commited = true;

        // With the track centred at x = 0 and a half-width of 2, start is x = 2 and end is x = -2.
        _needleStartPosition = _components.needleTrack.bounds.center;
        _needleStartPosition.x += _components.needleTrack.bounds.extents.x;

        _needleEndPosition = _components.needleTrack.bounds.center;
        _needleEndPosition.x -= _components.needleTrack.bounds.extents.x;

        _components.needle.position = _needleStartPosition;

        // The three checks below end the interaction when the basket is empty, when its first item
        // has no LoomMinigameData, or when that item holds fewer than quantityRequired. The needle
        // has already been reset to start in every case.
        if(_components.threadBasket.IsEmpty())
        {
            InteractEnd();
            return;
        }

        _currentData = _components.threadBasket.GetItemAtIndex(0).Item.GetData<LoomMinigameData>();

        if(_currentData == null)
        {
            InteractEnd();
            return;
        }

        if(_components.threadBasket.GetItemAtIndex(0).Quantity < _currentData.quantityRequired)
        {
            InteractEnd();
            return;
        }

        // Finds the largest breakpoint accuracy; breakpoints at 0.3, 0.6 and 0.9 give 0.9. An
        // empty yields list leaves it at 0, so every accuracy would then count as most accurate.
        _highestAccuracy = 0.0f;

        foreach(LoomMinigameData.YieldBreakpoint breakpoint in _currentData.yields)
        {
            if(breakpoint.accuracy > _highestAccuracy)
            {
                _highestAccuracy = breakpoint.accuracy;
            }
        }

        ResetZonePosition();

        // Prevents a second loop if the commit fires while a loop is still running.
        if(_needleCoroutine == null)
        {
            _needleCoroutine = StartCoroutine(GameplayLoop());
        }
    }

    private void Update()
    {
        // Cancel applies only after commit; before that, the trade handles closing. The VFX flags
        // are cleared here because ending the interaction stops the loop before the loop resets
        // them.
        if(running && _commited)
        {
            // Cancel interaction
            if(_parameters.cancelInput.GetInputPositive(interactingCharacter._controller, true))
            {
                _components._loomVFX._inRange = false;
                _components._loomVFX._isInGameplay = false;
                InteractEnd();
                return;
            }
        }
    }

    /// <summary>
    /// Gives each half of the zone a width of zoneWidth / 2, so the whole zone spans zoneWidth. It
    /// copies each half's size to that half's companion sprites, then places the zone at its fixed
    /// position or at the curve's value for time 0.
    /// </summary>
    private void ResetZonePosition()
    {
        Vector2 indicatorSize;

        indicatorSize = _components.zoneIndicatorLeft.size;
        indicatorSize.x = _currentData.zoneWidth / 2.0f;
        _components.zoneIndicatorLeft.size = indicatorSize;

        foreach(SpriteRenderer spr in _components.scaleWithLeftZoneIndicator)
        {
            spr.size = indicatorSize;
        }

        indicatorSize = _components.zoneIndicatorRight.size;
        indicatorSize.x = _currentData.zoneWidth / 2.0f;
        _components.zoneIndicatorRight.size = indicatorSize;

        foreach(SpriteRenderer spr in _components.scaleWithRightZoneIndiciator)
        {
            spr.size = indicatorSize;
        }

        if (_currentData.varyingPosition == false)
        {
            SetZonePosition(_currentData.zonePosition);
        }
        else
        {
            SetZonePosition(_currentData.zonePositionOverTime.Evaluate(0.0f));
        }
    }

    /// <summary>
    /// Maps percent to a point along the track where the whole zone still fits. With a 10-wide
    /// track centred at 0 and a 2-wide zone, the travel is 8: percent 0 puts the zone at x = 4 (the
    /// needle's start end), 0.5 at x = 0, and 1 at x = -4. Values outside 0 to 1 are clamped first.
    /// </summary>
    private void SetZonePosition(float percent)
    {
        percent = Mathf.Clamp01(percent);

        // The bounds start as a point at the zone's own position and grow to cover both halves.
        Bounds indicatorBounds = new Bounds(_components.zoneIndicator.position, Vector3.zero);
        indicatorBounds.Encapsulate(_components.zoneIndicatorLeft.bounds);
        indicatorBounds.Encapsulate(_components.zoneIndicatorRight.bounds);

        float distanceTraveled = _components.needleTrack.bounds.size.x - indicatorBounds.size.x;

        Vector3 zonePositionTarget = _components.needleTrack.bounds.center;
        zonePositionTarget.x += distanceTraveled / 2.0f;
        zonePositionTarget.x -= distanceTraveled * percent;
        _components.zoneIndicator.position = zonePositionTarget;
    }

    /// <summary>
    /// Drives the zone along zonePositionOverTime, using the seconds since this coroutine began as
    /// the curve's time. It runs until the interaction stops running or all coroutines are stopped.
    /// </summary>
    private IEnumerator MoveZonePosition()
    {
        float startTime = Time.time;

        while(running)
        {
            SetZonePosition(_currentData.zonePositionOverTime.Evaluate(Time.time - startTime));
            yield return null;
        }
    }

    /// <summary>
    /// The outer loop handles one batch of material per pass and checks each time that enough
    /// quantity remains. The inner loop runs one needle pass per cycle: cyclesPerThread in-zone
    /// cuts in a row earn a reward, and any miss restarts the count.
    /// </summary>
    private IEnumerator GameplayLoop()
    {
        foreach(GameObject enableObject in _toggles.enabledWhileInUse)
        {
            enableObject.SetActive(true);
        }

        int cyclesLeft = 0;

        // Intro
        yield return new WaitForAnimation(interactingCharacter._animator, _introClip, true);
        // The intro wait can outlast the interaction, so the loop bails out before touching the
        // character.
        if(running == false)
        {
            yield break;
        }
        Transform attachPoint;
        attachPoint = interactingCharacter._attachPoints[_parameters.attachPointName];
        // Attaches the thread line to the character's named attach point. OnInteractionEnd points
        // it back at the needle.
        _components.threadAttacher.followTransform = attachPoint;

        // The dynamic clip is paused on its first frame, and its frames are then set by hand from
        // the needle's position.
        interactingCharacter._animator.PlayFromFrame(_dynamicClip, 0);
        interactingCharacter._animator.Pause();

        if(_currentData.varyingPosition == true)
        {
            StartCoroutine(MoveZonePosition());
        }

        while (running)
        {
            if(_components.threadBasket.IsEmpty() == false)
                _components._loomVFX._loadedThreadCount = _components.threadBasket.GetItemAtIndex(0).Quantity;

            // Check materials
            if (_components.threadBasket.IsEmpty() || _components.threadBasket.GetItemAtIndex(0).Quantity < _currentData.quantityRequired)
            {
                _components._loomVFX._isInGameplay = false;
                InteractEnd();
                break;
            }

            ItemData currentMaterial = _components.threadBasket.GetItemAtIndex(0).Item;

            cyclesLeft = _parameters.cyclesPerThread;

            Bounds zoneBounds = new Bounds(_components.zoneIndicator.position, Vector3.zero);
            zoneBounds.Encapsulate(_components.zoneIndicatorLeft.bounds);
            zoneBounds.Encapsulate(_components.zoneIndicatorRight.bounds);

            // accuracy holds the latest pass's value. totalAccuracy adds accuracy /
            // cyclesPerThread for each in-zone cut, which gives their average once the set is
            // complete.
            float accuracy = 0.0f;
            float totalAccuracy = 0.0f;

            interactingCharacter._animator.SetFrame(1);

            while (running && cyclesLeft > 0)
            {
                yield return null;
                _components._loomVFX._isInGameplay = true;

                // Wait for pull down
                while(running && _parameters.pushInput.GetInputPositive(interactingCharacter._controller, true) == false)
                {
                    // Fires the press event every frame while waiting for the push input.
                    GameUtil.EventManager.FireEvent(GameEventType.STATION_LOOM_PRESS, null);
                    yield return null;
                }

                _components._loomVFX._startPullEvent.Invoke();

                bool cut = false;
                bool inZone = false;

                // pull down and wait for cut/completion
                while(running && _components.needle.position != _needleEndPosition)
                {
                    yield return null;

                    // Rebuilt each frame because MoveZonePosition may move the zone during the
                    // pass.
                    zoneBounds = new Bounds(_components.zoneIndicator.position, Vector3.zero);
                    zoneBounds.Encapsulate(_components.zoneIndicatorLeft.bounds);
                    zoneBounds.Encapsulate(_components.zoneIndicatorRight.bounds);

                    // The needle is in the zone only when it lies strictly between the zone's left
                    // and right bounds.
                    inZone = _components.needle.position.x - zoneBounds.min.x > 0 && _components.needle.position.x - zoneBounds.max.x < 0;
                    _components._loomVFX._inRange = inZone;

                    foreach (GameObject obj in _toggles.enabledWhileWithinZone)
                    {
                        obj.SetActive(inZone);
                    }

                    // Accuracy falls linearly from 1 at the zone centre to 0 at half the zone
                    // width. With zoneWidth 2 and the needle 0.25 from the centre, 1 - 0.25 / 1 =
                    // 0.75; a distance of 1 or more clamps to 0.
                    float dist = Mathf.Abs(_components.needle.position.x - _components.zoneIndicator.position.x);
                    accuracy = dist / (_currentData.zoneWidth / 2.0f);
                    accuracy = 1.0f - accuracy;
                    accuracy = Mathf.Clamp01(accuracy);

                    _components._loomVFX._accuracy = accuracy;

                    bool midAccurate = accuracy >= _highestAccuracy;
                    _components._loomVFX._inMostAccurateYield = midAccurate;

                    foreach (GameObject obj in _toggles.enabledWhileInMostAccurateYield)
                    {
                        obj.SetActive(midAccurate);
                    }

                    // A cut always ends the pass, but only an in-zone cut adds to the total. With
                    // cyclesPerThread 3 and in-zone cuts at 0.9, 0.6 and 0.75, the total is 0.3 +
                    // 0.2 + 0.25 = 0.75.
                    if (running && _parameters.cutInput.GetInputPositive(interactingCharacter._controller, true))
                    {
                        if (inZone)
                        {
                            totalAccuracy += accuracy / _parameters.cyclesPerThread;
                        }

                        cut = true;

                        _components._loomVFX._wheels.Stop();

                        if (midAccurate == false)
                        {
                            break;
                        }
                        else
                        {
                            _components._loomVFX._cutPerfectEvent.Invoke();
                            break;
                        }
                    }

                    // Move the needle
                    float percent = (_components.needle.position.x - _needleStartPosition.x) / (_needleEndPosition.x - _needleStartPosition.x);
                    // Speed is lerped between needleSpeed's start and end by the curve, sampled at
                    // the fraction of the track already covered.
                    float speed = Mathf.Lerp(_currentData.needleSpeed.start, _currentData.needleSpeed.end, _currentData.needleSpeedOverDistance.Evaluate(percent));
                    // MoveTowards never overshoots, so the needle lands exactly on the end
                    // position. The loop's equality test then ends the pass when no cut happens.
                    _components.needle.position = Vector3.MoveTowards(_components.needle.position, _needleEndPosition, speed * Time.deltaTime);

                    percent = (_components.needle.position.x - _needleStartPosition.x) / (_needleEndPosition.x - _needleStartPosition.x);
                    // Maps progress to frames 1 through the last frame. With a 10-frame clip,
                    // progress 0 gives frame 1, 0.25 gives round(2.25) + 1 = 3, and 1 gives 10,
                    // which is clamped to 9.
                    interactingCharacter._animator.SetFrame(Mathf.Clamp(Mathf.RoundToInt(percent * (_dynamicClip.frames.Length - 1)) + 1, 0, _dynamicClip.frames.Length - 1));
                
                    _components._loomVFX._wheels.Play();
                    // The wheel animation runs at three frames per second per unit of needle
                    // speed.
                    _components._loomVFX._wheels.ClipFps = 3 * speed;
                }

                _components._loomVFX._wheels.Stop();

                _components._loomVFX._endPullEvent.Invoke();

                foreach (GameObject obj in _toggles.enabledWhileWithinZone)
                {
                    obj.SetActive(false);
                }

                _components._loomVFX._inRange = false;

                // Only a cut inside the zone counts. A cut outside it, or letting the needle reach
                // the end, resets the cycle count and the total.
                if (cut && inZone)
                {
                    cyclesLeft--;
                    _components._loomVFX._cutEvent.Invoke();
                }
                else
                {
                    cyclesLeft = _parameters.cyclesPerThread;
                    totalAccuracy = 0.0f;
                }

                // The cycle is complete, reward the player
                if (cyclesLeft <= 0)
                {
                    List<ItemData> craftedItems = _currentData.QueryYieldTable(totalAccuracy);

                    foreach(ItemData data in craftedItems)
                    {
                        _components.spawner.Spawn(data, 1);
                    }

                    // Consumes the batch. The outer loop then checks the basket again before the
                    // next set.
                    _components.threadBasket.RemoveItemAtIndex(0, _currentData.quantityRequired);

                    // The fail event compares the last pass's accuracy, not the total, against the
                    // middle breakpoint at index floor(count / 2): index 1 for three breakpoints,
                    // index 2 for four.
                    if(_currentData.yields.Count > 1 && accuracy < _currentData.yields[Mathf.FloorToInt(_currentData.yields.Count / 2.0f)].accuracy)
                    {
                        GameUtil.EventManager.FireEvent(GameEventType.STATION_LOOM_FAIL, null);
                    }

                    GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(this.interactingCharacter, craftedItems));
                }

                // The needle returns to start after every pass, hit or miss, before the next push
                // is read.
                yield return StartCoroutine(NeedleReturn());

                foreach(GameObject obj in _toggles.enabledWhileInMostAccurateYield)
                {
                    obj.SetActive(false);
                }
            }
        }

        foreach (GameObject enableObject in _toggles.enabledWhileInUse)
        {
            enableObject.SetActive(false);
        }

        _needleCoroutine = null;
    }

    /// <summary>
    /// Slides the needle back toward start in +x at needleReturnSpeed per second, clamping so it
    /// lands exactly on start and the equality test ends the loop. needleReturnSpeed must be
    /// positive for the return to finish while running. Frames follow the same mapping as the
    /// forward pass.
    /// </summary>
    private IEnumerator NeedleReturn()
    {
        while(running && _components.needle.position.x != _needleStartPosition.x)
        {
            Vector3 nextPos = _components.needle.position;
            nextPos.x += _parameters.needleReturnSpeed * Time.deltaTime;

            if (nextPos.x > _needleStartPosition.x)
            {
                nextPos.x = _needleStartPosition.x;
            }

            _components.needle.position = nextPos;

            float percent = (_components.needle.position.x - _needleStartPosition.x) / (_needleEndPosition.x - _needleStartPosition.x);
            interactingCharacter._animator.SetFrame(Mathf.Clamp(Mathf.RoundToInt(percent * (_dynamicClip.frames.Length - 1)) + 1, 0, _dynamicClip.frames.Length - 1));

            yield return null;
        }
    }
}
