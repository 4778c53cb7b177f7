/*
 * A spawned peekaboo collectible. OnEnable plays its spawn clip, and the hit box is enabled once
 * that clip reaches frame 8. A qualifying trigger contact starts Collect, which fires _onCollect
 * and plays the despawn clip quickly. After 0.3 s, Collect disables the hit box, grants an XP
 * potion if the peekaboo is everlight-only, and spawns the reward. When the despawn clip
 * completes, DestroyRoutine fades the sprite, removes the peekaboo from its spawner's list and
 * destroys it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PeekabooCollectible : MonoBehaviour
{
    /// <summary>
    /// PeekabooSpawner clears this when the visible time runs out, so later contacts are ignored.
    /// </summary>
    [NonSerialized]
    public bool _canCollect = true;

    [Tooltip("If true, you can only collect this gameobject with the expand everlight and you will get XpPotion")]
    public bool _onlyCollideWithExpandEverlight;
    public GameObject _everlightPeekabooVisual;

    public BoxCollider2D _collectHitBox;
    public CollectibleRewardSpawner _collectibleRewardSpawner;

    public tk2dSpriteAnimator _animator;
    public string _spawnAnimation;
    public string _despawnAnimation;

    public ItemData _emptyBottle;
    public ItemData _xpPotion;

    public UnityEvent _onCollect;
    public string _playThisSoundOnCollect;

    public FX_LightburstUnlockable _lightburstUnlockable;

    public SpriteRenderer _glowHighlight;
    public Color _lightburstOnlyHighlightColor;
    public FX_LightFlare _glowFlare;

    PeekabooSpawner _objectSpawner;

    public PeekabooSpawner ObjectSpawner { get => _objectSpawner; set => _objectSpawner = value; }

    float _endPos;

    /// <summary>
    /// Set before Collect starts, so further contacts during its 0.3 s wait cannot collect a second
    /// time.
    /// </summary>
    bool _collected;

    public void OnEnable()
    {
        _collectHitBox.gameObject.SetActive(false);
        _animator.AnimationCompleted += AnimationCompleted;
        _animator.PlayFromFrame(_spawnAnimation, 0);
    }

    private void Update()
    {
        // Checked every frame while the spawn clip is current. The hit box is opened from frame 8
        // onward.
        if (_animator.CurrentClip.name == _spawnAnimation && _animator.CurrentFrame >= 8)
        {
            _collectHitBox.gameObject.SetActive(true);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!_collected && _canCollect && CanCollideWith(collision))
        {
            _collected = true;
            StartCoroutine(Collect(collision.transform));
        }
    }

    /// <summary>
    /// Everlight-only peekaboos accept only colliders on the PLAYER_COLLECT layer. All others also
    /// accept any collider whose parent Character is tagged Player or Cat.
    /// </summary>
    bool CanCollideWith(Collider2D collision) 
    {
        bool isCharacter = false;
        var characterComponent = collision.transform.GetComponentInParent<Character>();
        if (characterComponent != null)
        {
            if (characterComponent.gameObject.CompareTag("Player") ||
                characterComponent.gameObject.CompareTag("Cat"))
            {
                isCharacter = true;
            }
        }

        if (_onlyCollideWithExpandEverlight)
        {
            if (collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
            {
                return true;
            }
        }
        else if (isCharacter || collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
        {
            return true;
        }
        return false;
    }

    void AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == _despawnAnimation)
        {
            StartCoroutine(DestroyRoutine());
        }
    }

    IEnumerator DestroyRoutine()
    {
        // After a 0.5 s pause, the fade takes 0.5 s, because timer drops from 1 by twice deltaTime
        // each frame.
        yield return new WaitForSeconds(0.5f);

        // Fade out
        float timer = 1;
        while (timer > 0)
        {
            timer -= Time.deltaTime * 2;
            _animator.Sprite.color = new Color(1, 1, 1, timer);
            yield return null;
        }

        // The spawner must have set _objectSpawner before this runs. Removing the entry lets the
        // spawner's EndEvent finish early once the list is empty.
        _objectSpawner._peekaboosSpawned.Remove(this);
        _animator.AnimationCompleted -= AnimationCompleted;
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    IEnumerator Collect(Transform playerPos)
    {
        if (!string.IsNullOrEmpty(_playThisSoundOnCollect))
        {
            ObjectSpawner._audioManager.PlaySound(_playThisSoundOnCollect);
        }

        _onCollect.Invoke();

        if (_animator.CurrentClip.name != _despawnAnimation)
        {
            _animator.PlayFromFrame(_despawnAnimation, 0);
            // Raising the clip rate to 60 fps shortens the despawn clip after collection.
            _animator.ClipFps = 60;
        }

        yield return new WaitForSeconds(0.3f);

        _collectHitBox.gameObject.SetActive(false);

        if (_onlyCollideWithExpandEverlight)
        {
            GameUtil.PlayerCharacter._inventory.AddItem(_xpPotion, 1);
            GameUtil.ActivityLog.SendItemCollectMessage(_xpPotion, 1);
        }
        
        _collectibleRewardSpawner.SpawnReward(playerPos);
    }
}
