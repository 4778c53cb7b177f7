/*
 * Pushes a small object along its local right axis until its y falls below a height chosen at
 * random, then stops it, fires _onHitWater and fades its trail and ripple over one second before
 * destroying it. The velocity is set in FixedUpdate only until that height is crossed, and
 * _hitWater makes the crossing fire once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FX_ExocetCutsceneMini : MonoBehaviour
{
    public Rigidbody2D _rb;
    public SpriteRenderer _ripple;
    public TrailRenderer _trail;

    public UnityEvent _onHitWater;
    public UnityEvent _onSpawn;

    public Vector2 _killPosRange;

    public float _speed;

    float _killYPosition;
    bool _hitWater;
    GameObject _shake;

    private void Start()
    {
        // The height is rolled once per instance between the x and y of _killPosRange.
        _killYPosition = Random.Range(_killPosRange.x, _killPosRange.y);
        _onSpawn.Invoke();
    }

    void Update()
    {
        if (!_hitWater && transform.position.y < _killYPosition)
        {
            _hitWater = true;

            _onHitWater.Invoke();
            StartCoroutine(HitWater());
        }
    }

    private void FixedUpdate()
    {
        // Velocity is overwritten every physics step, so the object keeps a constant speed along
        // its right axis until it hits the water.
        if(!_hitWater)
            _rb.velocity = transform.right * _speed;
    }

    public IEnumerator HitWater()
    {
        _rb.velocity = Vector2.zero;

        Color initCol = _ripple.color;
        float initTrailWidth = _trail.widthMultiplier;
        float t = 0;

        while (t < 1)
        {
            _trail.widthMultiplier = Mathf.Lerp(initTrailWidth, 0f, t);
            Color alpha = _ripple.color;
            alpha.a = Mathf.Lerp(initCol.a, 0, t);
            _ripple.color = alpha;
            
            t += Time.deltaTime;

            yield return null;
        }

        Destroy(gameObject);
    }
}
