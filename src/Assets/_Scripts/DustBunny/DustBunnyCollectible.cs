/*
 * Drives one dust bunny's visuals and pickup. It mirrors the FleeAIController's state into the
 * walk and run behaviour objects and eases the sprite toward a near or far colour. When
 * teleporting is enabled, it turns the collect collider on or off by sprite alpha. On player
 * contact it spawns a reward and removes the whole bunny two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class DustBunnyCollectible : MonoBehaviour
{
    public GameObject _dustBunnyObject;
    public CollectibleRewardSpawner _collectibleRewardSpawner;
    public Collider2D _collect;
    public float _alphaValueToDisableCollider = 0.4f;

    public GameObject _walkBehaviour;
    public GameObject _runBehaviour;

    public Color _closeColor;
    public Color _farColor;

    [HideInInspector] public DustBunnySpawner _dustBunnySpawner;  // Ref assigned at spawn by _dustBunnySpawner
    bool _collected = false;
    FleeAIController _fleeAIController;

    public tk2dSprite _sprite;
    public tk2dSprite _glow;
    private Color _normalGlowColor;

    public ParticleSystem _collectParticles;

    public float _colorChangeRate;
    Color _bunnyColor;

    void Awake()
    {
        _fleeAIController = _dustBunnyObject.GetComponentInChildren<FleeAIController>();
        _normalGlowColor = _glow.color;
    }

    void Update()
    {
        if (_fleeAIController._wanderAroundTargetWhenFarFromPlayer)
        {
            if (_fleeAIController.IsWandering)
            {
                _walkBehaviour.SetActive(true);
                _runBehaviour.SetActive(false);
            }
            else
            {
                _walkBehaviour.SetActive(false);
                _runBehaviour.SetActive(true);
            }
        }
        if (_fleeAIController._canTeleport)
        {
            // _bunnyColor starts fully transparent and eases in. With teleporting on, the collider
            // stays off until alpha reaches _alphaValueToDisableCollider, which is 0.4 by default.
            if (_sprite.color.a >= _alphaValueToDisableCollider)
            {
                _collect.gameObject.SetActive(true);
            }
            else
            {
                _collect.gameObject.SetActive(false);
            }
        }

        Color wantedColor = _closeColor;
        if (_fleeAIController.IsInPlayerRadius)
        {
            wantedColor = _closeColor;
        }
        else
        {
            wantedColor = _farColor;
        }

        // This moves a fixed fraction per frame, so the fade speed depends on frame rate. At 0.1,
        // each frame closes a tenth of the remaining gap.
        _bunnyColor = Color.Lerp(_bunnyColor, wantedColor, _colorChangeRate);

        // Once collected, the sprite keeps the Color.clear that Collect set.
        if(!_collected)
        {
            _sprite.color = _bunnyColor;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!_collected)
        {
            Character character = collision.transform.root.GetComponentInChildren<Character>();
            if ((character != null && character.gameObject.tag == "Player") || collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
            {
                // The flag is set before the coroutine starts, so later trigger hits cannot grant
                // a second reward.
                _collected = true;
                StartCoroutine(Collect(collision.transform));
            }
        }
    }

    public IEnumerator Collect(Transform playerPos)
    {
        _collectibleRewardSpawner.SpawnReward(playerPos);
        _collectParticles.Play();
        _sprite.color = Color.clear;
        _glow.color = Color.clear;
        // The wait keeps the object alive while the collect particles play, and only then is the
        // whole bunny destroyed.
        yield return new WaitForSeconds(2f);

        Destroy(_dustBunnyObject);
    }
}
