/*
 * Runs one firefly event. It keeps the list of live collectibles, forwards Update and FixedUpdate
 * to each active one, and counts how many have left play. Each collectible reports through
 * FireflyDestroyed, and when the count reaches FireflyTotal the state is reset and
 * _enableWhenEventDone is activated. OnEnable moves the pattern sequence to the boat's prow,
 * creates a holder for spawned objects, and starts a coroutine that steps every insect sprite
 * through a shared 15-frame animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FireflyEventController : MonoBehaviour {
    public GameObject fireflyPrefabDefault;
    public GameObject resourceJellyfishPointer;

    public ObjectPool objectPool;

    public List<FireflyCollectible> FireFlyList {
        get { return fireFlyList; }
        set { fireFlyList = value;}
    }

    public float swarmSpeedDefault;
    public LayerType layerToSpawnOn;
    /// <summary>
    /// World X to the left of which each collectible removes itself in its own DoFixedUpdate.
    /// </summary>
    public float _destroyPastXPosition = -200;
    public GameObject _enableWhenEventDone;
    public AudioManager _audioManager;
    public GameObject _spawnedObjectHolder;

    private int _catchCounter;
    private Transform lowestBoatDeckPoint;

    private List<FireflyCollectible> fireFlyList = new List<FireflyCollectible>();
    private int _fireflyTotal;
    public Sprite[] _mainAnimationFrames = new Sprite[15];
    public Sprite[] _lineAnimationFrames = new Sprite[15];

    public int FireflyTotal {
        get {
            return _fireflyTotal;
        }
        set {
            _fireflyTotal = value;
        }
    }
    public Transform boatProw;
    public float xOffsetPositionOfPatterns;
    public GameObject _patternSequence;

    public Transform LowestBoatDeckPoint {
        get {
            return lowestBoatDeckPoint;
        }
        set {
            lowestBoatDeckPoint = value;
        }
    }
    void OnEnable() {
        // Needs a scene object tagged LowestBoatDeckPoint; if there is none, reading .transform on
        // the null result throws.
        LowestBoatDeckPoint = GameObject.FindGameObjectWithTag("LowestBoatDeckPoint").transform;
        //Moves the thing towards the bow of the boat.
        if (_patternSequence != null) {
            _patternSequence.transform.position = new Vector2(boatProw.position.x, _patternSequence.transform.position.y);

            // Turns the inspector offset into an absolute X by adding the pattern sequence's new X
            // to it.
            xOffsetPositionOfPatterns = _patternSequence.transform.position.x + xOffsetPositionOfPatterns;
        }
        if(_spawnedObjectHolder == null){
            _spawnedObjectHolder = new GameObject();
            _spawnedObjectHolder.name = transform.name + "_spawnedObjects";
            if (LevelTransitioner.GetInstance() != null && LevelTransitioner.GetInstance().CurrentLevel != null) {
                _spawnedObjectHolder.transform.parent = LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder;
            }
        }

        if (_patternSequence != null) {
            _patternSequence.SetActive(true);
        }

        StartCoroutine(Animate());
    }
    void OnDisable() {
        StopAllCoroutines();
    }
    /// <summary>
    /// Called for catches, drift-offs and timeouts alike; the counter rises even when the
    /// collectible is not in the list, and with FireflyTotal at 0 the first report ends the event.
    /// </summary>
    public void FireflyDestroyed(FireflyCollectible collectible) {
        if (fireFlyList.Contains(collectible)) {
            fireFlyList.Remove(collectible);
        }
        _catchCounter += 1;
        if(_catchCounter >= FireflyTotal){
            EndEvent();
        }
    }

    void EndEvent(){
        ResetState();
        if (_enableWhenEventDone != null) {
            _enableWhenEventDone.SetActive(true);
        }
    }

    /// <summary>
    /// Clearing the list stops this controller from forwarding updates to any remaining
    /// collectibles.
    /// </summary>
    public void ResetState() {
        _catchCounter = 0;
        FireflyTotal = 0;
        FireFlyList.Clear();
    }

    /// <summary>
    /// Advances all insects by one frame per rendered frame and wraps from 14 back to 0, so both
    /// sprite arrays need at least 15 entries.
    /// </summary>
    IEnumerator Animate() {
        int frame = 0;
        while (true) {
           for(int i = 0; i < fireFlyList.Count; i++){
            if(fireFlyList[i]!=null && fireFlyList[i]._insectRenderer!=null && fireFlyList[i]._insectRenderer.gameObject.activeSelf){
                fireFlyList[i]._insectRenderer.sprite = _mainAnimationFrames[frame];
                fireFlyList[i]._insectLineRenderer.sprite = _lineAnimationFrames[frame];
            }
           }
           if(frame == 14){
                frame =0;
           }else{
                frame += 1;
           }
            yield return new WaitForEndOfFrame();
        }

    }
    
    /// <summary>
    /// Null or inactive entries are skipped rather than removed from the list.
    /// </summary>
    public void FixedUpdate() {
        for(int i = 0; i < fireFlyList.Count; i++){
            if(fireFlyList[i]!=null && fireFlyList[i].gameObject.activeSelf){
                fireFlyList[i].DoFixedUpdate();
            }
        }
    }

    void Update() {
        for (int i = 0; i < fireFlyList.Count; i++) {
            if (fireFlyList[i] != null && fireFlyList[i].gameObject.activeSelf) {
                fireFlyList[i].DoUpdate();
            }
        }
    }
}
