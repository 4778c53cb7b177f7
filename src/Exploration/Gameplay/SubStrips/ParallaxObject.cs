/*
 * After a one-frame delay, registers this object with the global ParallaxManager at the boat
 * progress matching its x position, then fires _setupCompleteEvent. When _disableDistance is
 * positive, a coroutine keeps child sprite renderers on only while they are within that distance
 * of the player. It spreads this work over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;
using UnityEngine.Events;

public class ParallaxObject : MonoBehaviour {
    [Serializable]
    public class LayerObjectPair
    {
        public ParallaxLayer layer;
        public GameObject go;
    }

    public List<LayerObjectPair> _layers = new List<LayerObjectPair>();
    /// <summary>
    /// Zero or negative leaves every sprite renderer untouched.
    /// </summary>
    public float _disableDistance = -1.0f;
    [Tooltip("For debugging purposes, adds the parallax object to parallax manager with a position of zero")]
    public bool _debugCenterPositionOnBoat = false;
    public UnityEngine.Events.UnityEvent _setupCompleteEvent;

    tk2dBaseSprite[] _sprites;

    IEnumerator Start()
    {
        _sprites = GetComponentsInChildren<tk2dBaseSprite>();
        if (_disableDistance > 0.0f)
        {
            // Runs for the object's lifetime; OnDestroy stops it.
            StartCoroutine("ToggleSprites");
        }

        //wait a frame before adding to parallax manager, needs to wait for the boat movement manager to setup
        yield return null;

        ParallaxManager parallaxManager = GameUtil.ParallaxManager;
        BoatMovementManager boatMovement = GameUtil.BoatMovementManager;

        if (parallaxManager && boatMovement)
        {
            //if statement for substrips being deactivated/activated, to avoid adding parallax object multiple times
            if (null == parallaxManager._parallaxModules.Find(p => p.parallaxObject == this))
            if(Debug.isDebugBuild && _debugCenterPositionOnBoat)
            {
                // Only in debug builds does the flag register the object at zero units instead of
                // its own x.
                parallaxManager._parallaxModules.Add(new ParallaxManager.ParallaxModule(this, boatMovement.TransformUnitsIntoProgress(0)
                    , 0));
            }
            else
            {
                parallaxManager._parallaxModules.Add(new ParallaxManager.ParallaxModule(this, boatMovement.TransformUnitsIntoProgress(transform.position.x)
                    , 0));
            }
        }

        // Invoked whether or not registration took place.
        if(_setupCompleteEvent != null)
            _setupCompleteEvent.Invoke();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    IEnumerator ToggleSprites()
    {
        while(true)
        {
            float lastContextSwitchTime = Time.realtimeSinceStartup;

            foreach (var sprite in _sprites)
            {
                // Uses a square of side max(width, height), scaled by lossyScale and centred on
                // the sprite.
                Vector3 v = sprite.GetBounds().size;
                v.x = Mathf.Max(v.x,v.y);
                v.y = v.x;
                v.Scale(sprite.transform.lossyScale);

                Bounds bounds = new Bounds(sprite.transform.position, v);

                // Squared distances are compared. SqrDistance is 0 when the player is inside the
                // box, and a _disableDistance of 20 gives a threshold of 400.
                if (bounds.SqrDistance(GameUtil.PlayerObject.transform.position) < _disableDistance * _disableDistance)
                {
                    sprite.GetComponent<MeshRenderer>().enabled = true;
                }
                else
                {
                    sprite.GetComponent<MeshRenderer>().enabled = false;
                }

                // Yields once more than 0.0003 s of real time has passed since the last yield,
                // then resumes with the next sprite on the following frame.
                if (Time.realtimeSinceStartup - lastContextSwitchTime > 0.0003f)
                {
                    yield return null;
                    lastContextSwitchTime = Time.realtimeSinceStartup;
                }
            }
            // Also yields after each full pass, so the endless loop never runs twice within one
            // frame.
            yield return null;
        }
    }
}
