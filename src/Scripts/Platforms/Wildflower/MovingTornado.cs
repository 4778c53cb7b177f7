/*
 * Drifts toward random points in a box and spawns glim particles while the player is inside its
 * trigger. The x range spans the two corner transforms, and the y range runs from the bottom-left
 * y up by MaxYPositionVariation. A new point is chosen whenever the tornado comes within 10 units
 * of the current one. While a collider whose root holds a Character tagged Player is inside, a
 * coroutine periodically spawns particles that seek that collider's transform. Speed,
 * TimeToGetGlims and MaxYPositionVariation are only set through their properties and start at
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovingTornado : MonoBehaviour
{
    public Transform _topRight;
    public Transform _bottomLeft;

    /// <summary>
    /// Holds the spawn transform, the particle prefab, and the maximum force applied on each axis.
    /// </summary>
    [System.Serializable]
    public struct GlimCollect
    {
        public Transform glim;
        public GlimCollectParticle glimParticles;
        public float glimBurstForce;
    }

    public GlimCollect _glimCollect;
    private Vector2 _randomPoint;
    /// <summary>
    /// This is the position after the last step, used as the start point for MoveTowards.
    /// </summary>
    private Vector2 _currentPos;

    private float _speed;
    private float _timeToGetGlims;
    private float _maxYPositionVariation;

    #region Encapsulation (+Default Value)
    public float Speed
    {
        get
        {
            return _speed;
        }

        set
        {
            _speed = value;
        }
    }

    public float TimeToGetGlims
    {
        get
        {
            return _timeToGetGlims;
        }

        set
        {
            _timeToGetGlims = value;
        }
    }

    public float MaxYPositionVariation
    {
        get
        {
            return _maxYPositionVariation;
        }

        set
        {
            _maxYPositionVariation = value;
        }
    }
    #endregion

    void OnEnable()
    {
        _randomPoint = new Vector2(Random.Range(_bottomLeft.position.x, _topRight.position.x),
                                              Random.Range(_bottomLeft.position.y, _bottomLeft.position.y + MaxYPositionVariation));
        _currentPos = transform.position;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the speed is in units per
        // second.
        float step = Speed * Time.deltaTime;

        transform.position = Vector2.MoveTowards(_currentPos, _randomPoint, step);
        _currentPos = transform.position;

        // For example, with a speed of 20 and a fixed step of 0.02, the tornado moves 0.4 units
        // per step and re-targets once it is within 10 units of the point.
        if (Vector2.Distance(transform.position, _randomPoint) < 10)
        {
            _randomPoint = new Vector2(Random.Range(_bottomLeft.position.x, _topRight.position.x),
                                                  Random.Range(_bottomLeft.position.y, _bottomLeft.position.y + MaxYPositionVariation));
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Character player = collision.transform.root.GetComponentInChildren<Character>();
        if (player != null)
        {
            if (player.gameObject.tag == "Player")
            {
                // Every entering player collider starts its own spawning coroutine.
                StartCoroutine(CollectGlims(collision.transform));                
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        Character player = collision.transform.root.GetComponentInChildren<Character>();
        if (player != null)
        {
            if (player.gameObject.tag == "Player")
            {
                // Any player collider exiting stops every spawning coroutine on this component.
                StopAllCoroutines();
            }
        }
    }

    private IEnumerator CollectGlims(Transform playerPos)
    {
        while (true)
        {
            // The first particle appears one full delay after entry, not immediately.
            yield return new WaitForSeconds(TimeToGetGlims);

            GlimCollectParticle orb = Instantiate(_glimCollect.glimParticles, new Vector3(_glimCollect.glim.transform.position.x, _glimCollect.glim.transform.position.y, -155), Quaternion.identity);
            orb.rb = orb.GetComponent<Rigidbody2D>();
            orb.seekDelay = Random.Range(0.2f, 1.0f);
            float positionRange = _glimCollect.glimBurstForce;
            // Each axis gets an independent random force within plus or minus glimBurstForce. For
            // example, 100 gives -100 to 100 on x and on y.
            orb.rb.AddForce(new Vector2(Random.Range(-positionRange, positionRange), Random.Range(-positionRange, positionRange)));
            orb.playerPos = playerPos;
        }
    }
}
