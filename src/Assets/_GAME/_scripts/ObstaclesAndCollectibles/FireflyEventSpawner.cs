/*
 * Spawns one batch of collectibles in Start at random points inside its child collider, and sets
 * each one's layer, movement style, speed, boat and controller.
 */
using UnityEngine;

public class FireflyEventSpawner : ObjectSpawner{
    public LayerType _layerToSpawnOn;
    public float _speedMult;
    public FireflyCollectible.FireflyMovementType _movementType;
    public float percentageOfEvil;
    public float movementDifficulty;
    [HideInInspector]
    public FireflyEventController _fireflyEventController;

    /// <summary>
    /// Ensures Start spawns the swarm only once.
    /// </summary>
    bool spawnedSwarm = false;

    Transform boatTransform;
    void Awake() {
        if(_spawnedObjectHolder == null) {
            _spawnedObjectHolder = gameObject;
        }
    }
    void Start() {
		if (!spawnedSwarm) {
            boatTransform = FindObjectOfType<BoatStructure>().transform;
            spawnedSwarm = true;
            for (int count = 0; count < _batchSpawnOnEnable; count += 1) {
                SpawnObject();
            }
        }
    }
    /// <summary>
    /// Overridden with an empty body, so spawning happens only in Start.
    /// </summary>
    protected override void OnEnable (){
        
    }

    protected override GameObject CreateObject(){
        // Uses a random point within the first Collider2D on this object or its children.
        Vector3 pos = CollidersSpawner.FindRandomPointInCollider(transform.GetComponentInChildren<Collider2D>());
        GameObject go = InstantiateObject(pos);
        go.layer = (int)_layerToSpawnOn;
        FireflyCollectible firefly = go.GetComponent<FireflyCollectible>();
        firefly._moveType = _movementType;
        firefly.boatTransform = boatTransform;
        firefly._fireflyEventController = _fireflyEventController;

        if (firefly != null) {
            firefly._speedMult = _speedMult;
        }
        return go;
    }
}
