/*
 * A portal that emits moving collectibles. Spawn relies on the non-serialized fields being set
 * beforehand: it creates each _spawnList entry at this position, rotated by its angle offset,
 * under the MovingObjectSpawner's holder, and copies direction, speed and reward settings into
 * each MovingObjectCollectible. End stops the animation and fades the sprite before destroying the
 * portal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FX_ExocetSpawner : MonoBehaviour
{
    public SpriteRenderer _hintBeam;
    public tk2dSpriteAnimator _anim;
    public SpawnInstruction[] _spawnList;

    public ParticleSystem _spawnParticles;
    public float _animSpeed;

    /// <summary>
    /// Must be set before Spawn; it supplies the portal event and the parent holder, and is handed
    /// to every spawned collectible.
    /// </summary>
    [NonSerialized]
    public MovingObjectSpawner _movingObjectSpawner;

    [NonSerialized]
    public Vector2 _moveDirection;
    [NonSerialized]
    public float _speed;

    [NonSerialized]
    public int _nbGlimsToSpawn;

    [NonSerialized]
    public bool _spawnResources;
    [NonSerialized]
    public bool _collectGlims;
    [NonSerialized]
    public int _nbResourcesToSpawn;
    [NonSerialized]
    public ItemData _resource;
    [NonSerialized]
    public GameObject _resourceObj;

    [Serializable]
    public struct SpawnInstruction
    {
        public GameObject _prefabToSpawn;
        /// <summary>
        /// Added to the portal's z rotation, so a portal at 30 degrees with an offset of 90 spawns
        /// its object at 120 degrees.
        /// </summary>
        public float _zAngleOffset;
    }

    public void Start()
    {
    }

    void Update()
    {
        // Set every frame, so changes to _animSpeed take effect at once.
        _anim.ClipFps = _animSpeed;
    }

    public void Spawn()
    {
        _spawnParticles.Play();
        _movingObjectSpawner._onPortalSpawn.Invoke();

        foreach (SpawnInstruction spawnInstruction in _spawnList)
        {
            GameObject spawn = Instantiate(spawnInstruction._prefabToSpawn, transform.position, Quaternion.Euler(0f, 0f, transform.rotation.eulerAngles.z + spawnInstruction._zAngleOffset), _movingObjectSpawner._spawnedObjectHolder.transform);
            RenderingLayerMaskUpdater.SetupFor(spawn); 
            spawn.SetActive(true);

            MovingObjectCollectible movingObjectCollectible = spawn.GetComponent<MovingObjectCollectible>();
            movingObjectCollectible.MovingObjectSpawner = _movingObjectSpawner;
            movingObjectCollectible.Direction = _moveDirection;
            movingObjectCollectible._speed = _speed;

            // The glim count is always copied, while the resource settings below are copied only
            // when resources are enabled.
            movingObjectCollectible._rewardSpawner._glimCollect.nbGlimsToSpawn = _nbGlimsToSpawn;
            movingObjectCollectible._rewardSpawner._spawnResource = _spawnResources;
            if (_spawnResources)
            {
                movingObjectCollectible._rewardSpawner._collectGlims = _collectGlims;
                movingObjectCollectible._rewardSpawner._resourceSpawn.nbItemsToSpawn = _nbResourcesToSpawn;
                movingObjectCollectible._rewardSpawner._resourceSpawn.itemData = _resource;
                // The resource object is the first ItemSpawner found on the new instance or its
                // active children.
                movingObjectCollectible._rewardSpawner._resourceSpawn.resourceObj = spawn.GetComponentInChildren<ItemSpawner>().gameObject;
            }

            // The search includes inactive children; bad objects keep their own currency value.
            AddCurrencyOnEnable actorThatAddCurrency = spawn.GetComponentInChildren<AddCurrencyOnEnable>(true);
            if(actorThatAddCurrency != null && !movingObjectCollectible._isBadObject)
            {
                actorThatAddCurrency.currency = movingObjectCollectible._rewardSpawner._glimCollect.nbGlimsToSpawn;
            }
        }
    }

    public void End()
    {
        _anim.Stop();
        StartCoroutine(EndAnimation());
    }

    IEnumerator EndAnimation()
    {
        tk2dSprite sprite = GetComponentInChildren<tk2dSprite>();

        float t = 0;
        Color c = sprite.color;
        while (t < 1)
        {
            t += Time.deltaTime;
            // Alpha drops by deltaTime each frame, so after one second it has fallen by about one
            // from its starting value.
            c.a -= Time.deltaTime;
            sprite.color = c; 
            yield return null;
        }

        Destroy(gameObject);
    }
}
