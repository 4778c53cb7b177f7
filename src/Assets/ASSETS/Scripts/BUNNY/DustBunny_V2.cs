/*
 * Drives a collectible creature that hops away from the tracked player across a set of surface
 * points taken from the navigation graph. Each time it is enabled it prunes those points and fades
 * in through Appear, which holds _collected true so Update cannot start a hop or a pickup until
 * the fade ends. Update chooses whom to flee, eases the tint by distance, and starts the Flee
 * coroutine when that character is within _runAwayDistance or a random timer runs out; _fleeing
 * keeps it to one jump at a time. A touching player triggers Collect, which grants the event item,
 * hides the visuals and hands the object back to the spawner after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DustBunny_V2 : MonoBehaviour
{
    public tk2dSpriteAnimator _animator;
    public tk2dSpriteAnimator _glowAnimator;
    public tk2dSprite _sprite;
    public SpriteRenderer _glowSprite;
    /// <summary>
    /// Update starts a flee at or inside this distance; after every jump it is re-rolled within 3
    /// units either side of its starting value.
    /// </summary>
    public float _runAwayDistance;
    public float _moveSpeed;
    /// <summary>
    /// Length of the step away from the player that sets the flee target, and of the fallback
    /// probes Flee tries.
    /// </summary>
    public float _jumpDistanceSuggestion;
    /// <summary>
    /// Overwritten with the computed arc height on every jump, so an inspector value does not
    /// survive the first hop.
    /// </summary>
    public float _arcYOffset;
    public float _jumpArcAmount;
    /// <summary>
    /// Vertical gap at which the extra arc height falls to zero; with 10, a jump that rises 5 gets
    /// half of _jumpArcAmount.
    /// </summary>
    public float _yDeltaForLessArc;
    public float _jumpAnimFps;
    public float _runAnimFps;
    /// <summary>
    /// A surface point this close to an earlier kept point is dropped when the point list is built
    /// in OnEnable.
    /// </summary>
    public float _pruneJumpPointsDistance;

    public string _idleAnim;
    public string _jumpEndAnim;
    public string _runAnim;
    public string _fallAnim;

    public ParticleSystem _jumpParticles;
    public ParticleSystem _runParticles;
    public ParticleSystem _collectParticles;
    public ParticleSystem _appearParticles;

    /// <summary>
    /// Copied into _moveSpeed at the start of each jump; progress advances by deltaTime times this,
    /// so a jump takes about 1/_evadeSpeed seconds, and a level run at 70% of it takes longer.
    /// </summary>
    public float _evadeSpeed;

    public Color _farColor;
    public Color _closeColor;
    public float _colorChangeDistance;
    public ItemData _emptyBottle;

    public ItemData _eventItem;
    public UnityEvent _onCollect;

    DustBunnySpawner _spawner;
    PlayerController _catController;
    /// <summary>
    /// Candidate landing spots, rebuilt from the navigation graph on every enable.
    /// </summary>
    List<Vector2> _pointsOnSurface;
    /// <summary>
    /// Start of the jump in progress; with _arcPoint and _goalPoint it defines the curve that both
    /// Flee and the gizmos sample.
    /// </summary>
    Vector2 _currentPos;
    Vector2 _candidatePoint;
    /// <summary>
    /// Set for the whole jump so repeated Flee calls from Update do not start overlapping
    /// coroutines.
    /// </summary>
    bool _fleeing;
    /// <summary>
    /// Counts down every frame; at or below zero Update starts a hop even when nobody is near.
    /// </summary>
    float _randomFleeTimer;
    float _startRunAwayDistance;
    Vector2 _fleeGeneralGoal;
    /// <summary>
    /// True during Appear, Disappear and Collect; it blocks both fleeing and a second pickup.
    /// </summary>
    bool _collected;
    Vector2 _goalPoint;
    Vector2 _arcPoint;
    List<Vector2> _debugList;
    public CollectibleRewardSpawner _collectibleRewardSpawner;
    /// <summary>
    /// Must be assigned before Collect finishes, since Collect reports the catch to it and returns
    /// this object through its pool.
    /// </summary>
    internal DustBunnySpawner _dustBunnySpawner;
    private Color _colorGoal;
    private bool _blockColorLerping;

    private void Awake()
    {
        // The cat's controller is read each frame in Update to decide which character to flee from
        // outside coop.
        _catController = GameUtil.CatObject.GetComponentInChildren<PlayerController>();
        _debugList = new List<Vector2>();
        // Random delay of 0 to 6 seconds before the first hop that no player triggers.
        _randomFleeTimer = Random.Range(0, 6f);
        // Baseline that later re-rolls of _runAwayDistance are centred on.
        _startRunAwayDistance = _runAwayDistance;
    }

    void Update()
    {
        Vector2 playerPosition;
        float distance = 0;

        if (GameUtil.CoopMode)
        {
            // Flees whichever of the two is nearer; on an exact tie the player object is chosen.
            playerPosition = Vector2.Distance(GameUtil.PlayerObject.transform.position, transform.position) > Vector2.Distance(GameUtil.CatObject.transform.position, transform.position) ? GameUtil.CatObject.transform.position : GameUtil.PlayerObject.transform.position;
        }
        else
        {
            // Outside coop the cat is tracked when its controller's _playerId is 0, otherwise the
            // player object is.
            if (_catController._playerId == 0)
            {
                playerPosition = GameUtil.CatObject.transform.position;
            }
            else
            {
                playerPosition = GameUtil.PlayerObject.transform.position;
            }
        }

        distance = Vector2.Distance(playerPosition, transform.position);

        if (!_blockColorLerping)
        {
            if (distance <= _colorChangeDistance)
            {
                _colorGoal = _closeColor;
            }
            else
            {
                _colorGoal = _farColor;
            }
            // A factor of deltaTime times 5 closes about 8% of the remaining colour gap per frame
            // at 60 fps.
            _sprite.color = Color.Lerp(_sprite.color, _colorGoal, Time.deltaTime * 5f);
        }

        Vector2 VectorBetweenPlayerAndBunny = transform.position - (Vector3)playerPosition;


        // Point one jump length directly away from the player; bunny at (0,0), player at (-3,0)
        // and a suggestion of 8 give (8,0).
        _fleeGeneralGoal = (Vector2)transform.position + (VectorBetweenPlayerAndBunny.normalized * _jumpDistanceSuggestion);

        if (!_collected)
        {
            if (distance <= _runAwayDistance)
            {
                Flee(VectorBetweenPlayerAndBunny);
            }

            // A running jump is not restarted, because the Flee wrapper checks _fleeing; the timer
            // is only reset when a jump ends.
            if (_randomFleeTimer <= 0)
            {
                Flee(VectorBetweenPlayerAndBunny);
            }
        }

        _randomFleeTimer -= Time.deltaTime;
    }

    /// <summary>
    /// Starts a jump only when none is running.
    /// </summary>
    private void Flee(Vector2 VectorBetweenPlayerAndBunny)
    {
        if (!_fleeing)
        {
            float modifier = Random.Range(.3f, 1f);
            int height = Random.Range(0, 2);

            // height is 0 or 1, because the integer Random.Range excludes its maximum, so about
            // half the hops aim half a jump length higher.
            StartCoroutine(Flee(_fleeGeneralGoal + (Vector2.up * (_jumpDistanceSuggestion / 2) * height), VectorBetweenPlayerAndBunny.normalized));
        }
    }

    /// <summary>
    /// Picks a landing point, chooses the animation, moves along a curve frame by frame, then
    /// restores idle and re-rolls the timer and the flee distance.
    /// </summary>
    private IEnumerator Flee(Vector2 pointSuggestion, Vector2 pushVector)
    {
        _debugList.Clear();
        _fleeing = true;
        float t = 0;
        _currentPos = transform.position;
        // Kept equal to the start point, so the final fallback makes the jump end where it began.
        Vector2 previousPos = _currentPos;

        // The suggestion snaps to the nearest surface point; if that is the spot the bunny already
        // stands on, no move was found and the probes below are tried.
        _candidatePoint = GetClosestTerrainPointToThis(pointSuggestion);

        //Method to attempt to find another point if the first one does not exist
        if (_candidatePoint == _currentPos)
        {
            // Integer range 0 to 3 picks one of four probes: right, left, up-left or up-right.
            int randomPointAttempt = Random.Range(0, 4);

            if (randomPointAttempt == 0)
            {
                _candidatePoint = GetClosestTerrainPointToThis(_currentPos + (Vector2.right * _jumpDistanceSuggestion));
                _debugList.Add(_currentPos + (Vector2.right * _jumpDistanceSuggestion));
            }
            else if (randomPointAttempt == 1)
            {
                _candidatePoint = GetClosestTerrainPointToThis(_currentPos + (Vector2.left * _jumpDistanceSuggestion));
                _debugList.Add(_currentPos + (Vector2.left * _jumpDistanceSuggestion));
            }
            else if (randomPointAttempt == 2)
            {
                _candidatePoint = GetClosestTerrainPointToThis(_currentPos + (Vector2.left * _jumpDistanceSuggestion) + (Vector2.up * _jumpDistanceSuggestion));
                _debugList.Add(_currentPos + (Vector2.left * _jumpDistanceSuggestion) + (Vector2.up * _jumpDistanceSuggestion));
            }
            else if (randomPointAttempt == 3)
            {
                _candidatePoint = GetClosestTerrainPointToThis(_currentPos + (Vector2.right * _jumpDistanceSuggestion) + (Vector2.up * _jumpDistanceSuggestion));
                _debugList.Add(_currentPos + (Vector2.right * _jumpDistanceSuggestion) + (Vector2.up * _jumpDistanceSuggestion));
            }


            //Last desperate attempt to find a reachable point
            if (_candidatePoint == _currentPos)
            {
                // Probes one jump length in the opposite direction to pushVector, which is toward
                // the player.
                _candidatePoint = GetClosestTerrainPointToThis(_currentPos + (pushVector * -_jumpDistanceSuggestion));
                _debugList.Add(_currentPos + (pushVector * -_jumpDistanceSuggestion));
            }

            //Fallback
            if (_candidatePoint == _currentPos)
            {
                _candidatePoint = previousPos;
                _debugList.Add(previousPos);
            }
        }

        _goalPoint = _candidatePoint;

        Vector2 goalMinusCurrent = (_goalPoint - _currentPos).normalized;

        //Since the jump path is done in a arc, the target point is playing against the direction of the player.. this means.. can cause bugs if not taking some things into account.. so the following code does that
        bool isGoalInOppositeDirectionToCat = false;
        // A dot below -0.85 means the goal direction lies within about 32 degrees of pointing
        // straight back toward the player.
        if (Vector2.Dot(pushVector, goalMinusCurrent) < -0.85f)
        {
            isGoalInOppositeDirectionToCat = true;
        }

        // The curve's control point sits above the higher of the two endpoints.
        Vector2 highestPoint = _goalPoint.y > _currentPos.y ? _goalPoint : _currentPos;
        // Extra height shrinks as the vertical gap grows; with _yDeltaForLessArc 10 and
        // _jumpArcAmount 4, a rise of 5 gives 0.5 and an offset of 2, and a drop of 12 clamps to
        // 0.
        float yOffsetAmount = 1 - (Mathf.Clamp01(Mathf.Abs(_goalPoint.y - _currentPos.y) / _yDeltaForLessArc));
        _arcYOffset = yOffsetAmount * _jumpArcAmount;
        _arcPoint = new Vector2((_currentPos.x + _goalPoint.x) / 2, highestPoint.y + _arcYOffset);
        bool screwAnimationStuff = false;
        _moveSpeed = _evadeSpeed;

        //If the target point is on the same Y level as current point, run instead of jumping. also skip some calculations about height and what arc animation to use (jump start/end)
        if (Mathf.Abs(_goalPoint.y - _currentPos.y) <= 2)
        {
            screwAnimationStuff = true;
            if (!isGoalInOppositeDirectionToCat)
            {
                // Flattening the control point to the higher endpoint turns the run into a
                // near-straight slide.
                _arcPoint = new Vector2((_currentPos.x + _goalPoint.x) / 2, highestPoint.y);
                _animator.PlayFromFrame(_runAnim, 0);
                _animator.ClipFps = _runAnimFps;
                _runParticles.Play();
                _moveSpeed *= .7f;
            }
            else
            {
                // A level target back toward the player keeps the raised arc and plays the jump
                // animation instead of the run.
                _animator.PlayFromFrame(_jumpEndAnim, 0);
                _animator.ClipFps = _jumpAnimFps;
                _jumpParticles.Play();
            }
        }



        //Flip sprite if going left/right
        if (_goalPoint.x < transform.position.x)
        {
            // Mirrors the sprite by the animator's local x scale when the goal lies to the left.
            _animator.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            _animator.transform.localScale = new Vector3(1, 1, 1);
        }

        if (!screwAnimationStuff)
        {
            // A target within 5 units horizontally and more than 5 below plays the fall clip,
            // which leaves the frame rate unchanged and emits no particles.
            if (Mathf.Abs(_goalPoint.x - _currentPos.x) <= 5 && _goalPoint.y - _currentPos.y < -5)
            {
                _animator.PlayFromFrame(_fallAnim, 0);
            }
            else
            {
                _animator.PlayFromFrame(_jumpEndAnim, 0);
                _animator.ClipFps = _jumpAnimFps;
                _jumpParticles.Play();
            }
        }

        while(t <= 1)
        {
            // Vector2.Lerp clamps t, so the last frame lands exactly on _goalPoint even when t
            // passes 1.
            t += Time.deltaTime * _moveSpeed;
            // Quadratic Bezier with _arcPoint as control; at t 0.5 it is half of the control
            // height above level endpoints, so an offset of 4 peaks at 2.
            transform.position = Vector2.Lerp(Vector2.Lerp(_currentPos, _arcPoint, t), Vector2.Lerp(_arcPoint, _goalPoint, t), t);
            yield return null;
        }

        _fleeing = false;
        _animator.PlayFromFrame(_idleAnim, 0);
        _runParticles.Stop();
        _randomFleeTimer = Random.Range(0, 6f);
        // With a starting distance of 10 the next flee radius falls between 7 and 13.
        _runAwayDistance = Random.Range(_startRunAwayDistance - 3f, _startRunAwayDistance + 3f);
    }

    private bool _canCollect = true;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!_collected && _canCollect)
        {
            // The Character is searched for from the root of whatever touched the trigger, not
            // only on the collider itself.
            Character character = collision.transform.root.GetComponentInChildren<Character>();

            // Accepts a Character tagged Player, or any collider on the PLAYER_COLLECT layer even
            // without a Character.
            if ((character != null && character.gameObject.tag == "Player") || collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
            {
                _collected = true;
                StartCoroutine(Collect(collision.transform));
            }
        }
    }

    /// <summary>
    /// Grants the reward at once, hides the visuals while the collect particles play, then after
    /// two seconds hands the object back to the spawner.
    /// </summary>
    public IEnumerator Collect(Transform playerPos)
    {
        _onCollect.Invoke();
        _collectibleRewardSpawner.SpawnReward(playerPos);
        // Adds one _eventItem to the player's inventory and posts a collect message for it.
        GameUtil.PlayerCharacter._inventory.AddItem(_eventItem, 1, false);
        GameUtil.ActivityLog.SendItemCollectMessage(_eventItem, 1);
        _collectParticles.Play();
        _runParticles.Stop();
        // Only the renderers are hidden here; the object stays active so this coroutine and the
        // particles can keep running.
        _animator.Sprite.GetComponent<MeshRenderer>().enabled = false;
        _glowAnimator.Sprite.GetComponent<MeshRenderer>().enabled = false;
        _glowSprite.enabled = false;

        yield return new WaitForSeconds(2f);

        _dustBunnySpawner.DustBunnyCaught(this);

        // Deactivating before the renderers are re-enabled keeps the restored visuals from
        // showing; on reuse OnEnable runs Appear again.
        gameObject.SetActive(false);

        _animator.Sprite.GetComponent<MeshRenderer>().enabled = true;
        _glowAnimator.Sprite.GetComponent<MeshRenderer>().enabled = true;
        _glowSprite.enabled = true;

        _collected = false;

        _dustBunnySpawner._objectPool.DestroyObjectPool(gameObject);
    }

    /// <summary>
    /// Fades sprite and glow alpha from their current values to zero over one second, holding
    /// _collected true so the bunny neither hops nor can be picked up, then hides the renderers.
    /// </summary>
    public IEnumerator Disappear()
    {
        _collected = true;
        _blockColorLerping = true;
        tk2dBaseSprite sprite = _animator.Sprite;
        float glowInitAlpha = _glowSprite.color.a;
        float spriteInitAlpha = sprite.color.a;
        float t = 1f;

        while(t > 0f)
        {
            t -= Time.deltaTime;
            Color alpha = sprite.color;
            alpha.a = Mathf.Lerp(0f, spriteInitAlpha, t);
            sprite.color = alpha;

            alpha = _glowSprite.color;
            alpha.a = Mathf.Lerp(0f, glowInitAlpha, t);
            _glowSprite.color = alpha;
            yield return null;
        }

        _runParticles.Stop();
        _animator.Sprite.GetComponent<MeshRenderer>().enabled = false;
        _glowAnimator.Sprite.GetComponent<MeshRenderer>().enabled = false;
        _glowSprite.enabled = false;
    }

    /// <summary>
    /// Linear scan; on equal distances the later point wins because of &lt;=, and an empty list
    /// returns Vector2.zero.
    /// </summary>
    private Vector2 GetClosestTerrainPointToThis(Vector2 point)
    {
        float distance = float.MaxValue;
        Vector2 finalPoint = Vector2.zero;
        foreach (Vector2 p in _pointsOnSurface)
        {
            float distanceToThisPoint = Vector2.Distance(p, point);
            if (distanceToThisPoint <= distance)
            {
                distance = distanceToThisPoint;
                finalPoint = p;
            }
        }

        return finalPoint;
    }

    /// <summary>
    /// Runs on every activation, including reuse after collection, so the point list is rebuilt
    /// each time.
    /// </summary>
    private void OnEnable()
    {
        _pointsOnSurface = RemovePointsThatAreTooCloseTogether(GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface());


        _animator.PlayFromFrame(_idleAnim, 0);
        StartCoroutine(Appear());
    }

    /// <summary>
    /// Fades alpha up from zero to the value read at the start over one second; _collected stays
    /// true until the fade ends.
    /// </summary>
    public IEnumerator Appear()
    {
        _collected = true;
        _blockColorLerping = true;
        tk2dBaseSprite sprite = _animator.Sprite;
        float glowInitAlpha = _glowSprite.color.a;
        float spriteInitAlpha = sprite.color.a;
        _appearParticles.Play();
        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime;
            Color alpha = sprite.color;
            alpha.a = Mathf.Lerp(0f, spriteInitAlpha, t);
            sprite.color = alpha;

            alpha = _glowSprite.color;
            alpha.a = Mathf.Lerp(0f, glowInitAlpha, t);
            _glowSprite.color = alpha;
            yield return null;
        }

        _blockColorLerping = false;
        _collected = false;
    }

    /// <summary>
    /// Keeps the first point of each cluster: an unmarked point marks later points within
    /// _pruneJumpPointsDistance, and marked points mark nothing. For A, B, C at x 0, 1 and 2 with a
    /// limit of 1.5, A marks B and C survives. The list passed in is changed and returned.
    /// </summary>
    List<Vector2> RemovePointsThatAreTooCloseTogether(List<Vector2> list)
    {
        List<Vector2> pointsToRemove = new List<Vector2>(16);
        for (int i = 0; i < list.Count; i++)
        {
            if (!pointsToRemove.Contains(list[i]))
            {
                for (int y = i + 1; y < list.Count; y++)
                {
                    if (!pointsToRemove.Contains(list[y]))
                    {
                        if (Vector2.Distance(list[i], list[y]) <= _pruneJumpPointsDistance)
                        {
                            pointsToRemove.Add(list[y]);
                        }
                    }
                }
            }
        }

        foreach (var item in pointsToRemove)
        {
            list.Remove(item);
        }

        return list;
    }

    /// <summary>
    /// Uses the same choice of target as Update, but in coop either character counts, and the
    /// comparison is strict, against the current re-rolled radius.
    /// </summary>
    public bool IsCatOrPlayerClose()
    {
        if (GameUtil.CoopMode)
            return (Vector2.Distance(GameUtil.PlayerObject.transform.position, transform.position) < _runAwayDistance) || Vector2.Distance(GameUtil.CatObject.transform.position, transform.position) < _runAwayDistance;

        if (_catController._playerId == 0)
        {
            return Vector2.Distance(GameUtil.CatObject.transform.position, transform.position) < _runAwayDistance;
        }
        else
        {
            return Vector2.Distance(GameUtil.PlayerObject.transform.position, transform.position) < _runAwayDistance;
        }
    }

    /// <summary>
    /// Editor view: green for the flee suggestion, magenta for the goal and probes, red for the
    /// control point and the surface points, and 200 samples of the active curve.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(_fleeGeneralGoal, 1);

        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(_goalPoint, 1);


        if (_fleeing)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(_arcPoint, Vector3.one);

            Gizmos.color = Color.green;
            for (int i = 0; i < 200; i++)
            {
                float t = (float)i / 200;
                Gizmos.DrawWireSphere(Vector2.Lerp(Vector2.Lerp(_currentPos, _arcPoint, t), Vector2.Lerp(_arcPoint, _goalPoint, t), t), .03f);
            }

            foreach (var item in _debugList)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireCube(item, Vector3.one * 2);
            }

        }

        Gizmos.color = Color.red;
        if (_pointsOnSurface != null)
        {
            foreach (Vector2 item in _pointsOnSurface)
            {
                Gizmos.DrawWireCube(item, Vector3.one * .1f);
            }
        }
    }
}
