using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grows fruit for a planted seed. It takes the fruit data from the grower's seed, spawns fruit
/// sprites under _fruitHolder, and turns on the harvest response once growth reaches growTime.
/// </summary>
public class FruitGrower : SerializableObject
{
    public OrchardHarvestInteractionResponse _harvestInteractionResponse;
    public PlantingMinigameGrower _plantGrower;
    public SpriteRenderer _fruitTemplate;
    public Transform _fruitHolder;
    public CircleCollider2D _fruitSpawnZone;
    ///<summary>
    ///Fruit renderers list currently instantiated in the scene
    ///</summary>
    private List<SpriteRenderer> _fruitSprites = new List<SpriteRenderer>();

    ///<summary>
    ///Save data of the grower: the growth start time, the growth modifiers and the FruitData which gives all information to the grower to grow the fruits.
    ///</summary>
    private FruitGrowSaveData _fruitGrowthData = new FruitGrowSaveData();

    ///<summary>
    ///This holds the local positions of the currently instantiated fruits.
    ///</summary>
    private List<Vector2> _fruitPositions = new List<Vector2>();
    public FruitGrowSaveData fruitGrowthData { get { return _fruitGrowthData; } set { _fruitGrowthData = value; } }

    [System.Serializable]
    public class FruitGrowSaveData
    {
        ///<summary>
        ///Modifiers to decrease or increase the time of growth of the plants.
        ///</summary>
        private List<PlantingGrowthModifier> plantGrowthModifiers = new List<PlantingGrowthModifier>();

        ///<summary>
        ///Progress value for the Grower
        ///</summary>
        [SerializeField] public float growStartTime = 0f;

        ///<summary>
        ///Stock the fruit planting data
        ///</summary>
        FruitPlantingMinigameData fruitData;
        public FruitPlantingMinigameData FruitData { get { return fruitData; } set { fruitData = value; } }

        public void AddGrowthModifier(PlantingGrowthModifier modifier)
        {
            // Every accessor recreates the list if it is null, so callers never hit a null
            // reference.
            if (plantGrowthModifiers == null)
            {
                plantGrowthModifiers = new List<PlantingGrowthModifier>();
            }
            plantGrowthModifiers.Add(modifier);
        }

        public void RemoveGrowthModifier(PlantingGrowthModifier modifier)
        {
            if (plantGrowthModifiers == null)
            {
                plantGrowthModifiers = new List<PlantingGrowthModifier>();
            }
            plantGrowthModifiers.Remove(modifier);
        }

        public bool HasGrowthModifier(PlantingGrowthModifier modifier)
        {
            if (plantGrowthModifiers == null)
            {
                plantGrowthModifiers = new List<PlantingGrowthModifier>();
            }
            return plantGrowthModifiers.Contains(modifier);
        }

        /// <summary>
        /// Multiplies each added modifier by each FruitData modifier evaluated for the plant, so 2
        /// and 0.5 give 1. Outside play mode the result is always 1 and FruitData is never read.
        /// </summary>
        public float GetGrowthMultiplier(GameObject plant)
        {
            float multiplier = 1f;
            if (Application.isPlaying)
            {
                if (plantGrowthModifiers == null)
                {
                    plantGrowthModifiers = new List<PlantingGrowthModifier>();
                }

                foreach (var mod in plantGrowthModifiers)
                {
                    multiplier *= mod.multiplier;
                }

                foreach (var mod in FruitData.growthModifiers)
                {
                    multiplier *= mod.Evaluate(plant);
                }

            }
            return multiplier;
        }

    }

    ///<summary>
    ///Populate the position of all the current fruit instantiated.
    ///</summary>
    public void AddCurrentFruitPositionsToList()
    {
        // Cleared first so that repeated calls do not duplicate positions.
        _fruitPositions.Clear();

        // Enumerating a Transform visits only its direct children.
        foreach (Transform fruit in _fruitHolder)
        {
            _fruitPositions.Add(fruit.localPosition);
        }
    }

    ///<summary>
    ///Public call to recreate the fruits
    ///</summary>
    public void SpawnFruits()
    {
        SpawnFruit(_fruitGrowthData.FruitData.fruit.sprite);
    }


    ///<summary>
    ///Spawn the fruits in the pre-computed positions or at random positions, with random rotations and color variations
    ///</summary>
    public void SpawnFruit(Sprite sprite = null)
    {
        // Clearing first makes a respawn replace the fruits instead of adding to them.
        ClearFruit();
        // The zone is placed and sized from this fruit's data before any random point is sampled
        // in it.
        _fruitSpawnZone.transform.localPosition = _fruitGrowthData.FruitData.spawnAreaCenter;
        _fruitSpawnZone.radius = _fruitGrowthData.FruitData.spawnAreaRadius;

        //Create fruits to random positions in a certain area
        if (_fruitGrowthData.FruitData.spawnRandomPositions)
        {
            for (int i = 0; i < _fruitGrowthData.FruitData.fruitQuantity; i++)
            {
                Vector2 pos = GetRandomPointInCollider();
                InstanciateFruit(pos, sprite);
            }
        }
        //Create fruits to pre-computed positions
        else if (_fruitGrowthData.FruitData.allfruitPositions != null && _fruitGrowthData.FruitData.allfruitPositions.Count > 0)
        {
            foreach (var pos in _fruitGrowthData.FruitData.allfruitPositions)
            {
                // Pre-computed positions are local to _fruitHolder, so they are applied as local
                // positions.
                InstanciateFruit(pos, sprite, true);
            }

        }
    }

    /// <summary>
    /// based on the fruit spawn Zone(Circle collider) find random position in the collider.
    /// This insure the spawn wiithin the soil spawn zone and prevent spawning out.
    /// </summary>
    /// <returns></returns>
    private Vector3 GetRandomPointInCollider()
    {
        // Picks points in the circle's bounding box and keeps the first one inside the circle. A
        // circle fills about 78.5% of its box, so 20 tries almost always succeed. After 20 misses
        // the point is the world origin.
        for (int i = 0; i < 20; i++)
        {
            float x = Random.Range(_fruitSpawnZone.bounds.min.x, _fruitSpawnZone.bounds.max.x);
            float y = Random.Range(_fruitSpawnZone.bounds.min.y, _fruitSpawnZone.bounds.max.y);
            // Takes z from the zone so the point lies on the collider's plane.
            Vector3 point = new Vector3(x, y, _fruitSpawnZone.transform.position.z);

            if (_fruitSpawnZone.OverlapPoint(point))
                return point;
        }

        return Vector3.zero;
    }


    /// <summary>
    /// Instanciate a fruit at the given position with a random rotation. Set a random sprite color based on the fruit data.
    /// </summary>
    private void InstanciateFruit(Vector2 position, Sprite sprite = null, bool useLocalPosition = false)
    {
        Quaternion quaternion = new Quaternion();
        // Each fruit gets a random Z angle between minZRotation and maxZRotation, for example -20
        // to 20 degrees.
        quaternion.eulerAngles = new Vector3(0, 0, Random.Range(_fruitGrowthData.FruitData.minZRotation, _fruitGrowthData.FruitData.maxZRotation));

        //Create fruit
        SpriteRenderer fruit = Instantiate(_fruitTemplate, position, quaternion, _fruitHolder);

        //Update the position of the fruit to be sure to display properly. 
        if (useLocalPosition)
        {
            // Instantiate treated position as a world position, so it is reassigned here relative
            // to the holder.
            fruit.transform.localPosition = position;
        }

        fruit.sprite = sprite;

        //Set color variation
        if (_fruitGrowthData.FruitData._colorVariations.Count > 0)
        {
            // The int overload of Random.Range excludes its maximum, so the index always stays in
            // range.
            fruit.color = _fruitGrowthData.FruitData._colorVariations[Random.Range(0, _fruitGrowthData.FruitData._colorVariations.Count)];
        }

        // Activated explicitly so the clone shows even when the template is inactive.
        fruit.gameObject.SetActive(true);
        _fruitPositions.Add(fruit.transform.localPosition);
        _fruitSprites.Add(fruit);
    }

    ///<summary>
    ///Clear all the data holding the position and the sprite renderer. Also destroy all instantiated fruit
    ///</summary>
    public void ClearFruit()
    {
        _fruitPositions.Clear();
        _fruitSprites.Clear();
        // Destroy is deferred to the end of the frame, so these children stay under _fruitHolder
        // until then.
        foreach (Transform fruit in _fruitHolder)
        {
            Destroy(fruit.gameObject);
        }

    }

    ///<summary>
    ///Check if the time between now and the growStartTime is >= to the growTime.
    ///</summary>
    public bool FruitFinishedGrowing()
    {
        // As a side effect, this refreshes the fruit sprites through GrowFruit(false).
        GrowFruit(false);
        float timeSinceStart = GameUtil.DayScheduleManager._currentTime - _fruitGrowthData.growStartTime;
        // A growStartTime of 0 means growth never started, so this returns false. Unlike the
        // progress-sprite branch of GrowFruit, no growth multiplier applies here.
        return _fruitGrowthData.growStartTime != 0 && timeSinceStart >= _fruitGrowthData.FruitData.growTime;
    }

    /// <summary>
    /// Set the FruitPlantingMinigameData to the fruit grower, if fruit already exist, set the FruitPlantingMinigameData to the grower and spawn fruits depending on the growTime.
    /// </summary>
    private void Initialize()
    {
        // Fruit data is copied only when the whole grower chain exists. Otherwise FruitData stays
        // null and OnHourChanged skips growing.
        if (_fruitGrowthData != null && _plantGrower != null && _plantGrower.growingSeed != null && _plantGrower.growingSeed.plantingData != null)
        {
            _fruitGrowthData.FruitData = _plantGrower.growingSeed.plantingData.fruitData;
            // firstSpawn makes GrowFruit instantiate renderers instead of only swapping sprites.
            GrowFruit(true);
        }
    }

    private void OnDisable() {
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourChanged;        
    }

    private void OnEnable() {
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourChanged;
    }
    private void OnHourChanged(int hour)
    {
        // FruitData is null until Initialize finds a seed with fruit data.
        if (_fruitGrowthData != null && _fruitGrowthData.FruitData != null)
        {
            GrowFruit(false);
        }
    }

    public void UpdateFruitSprite(Sprite sprite)
    {
        foreach (var fruitSpriteRenderer in _fruitSprites)
        {
            fruitSpriteRenderer.sprite = sprite;
        }
    }

    /// <summary>
    /// Get time since last fruit grow, if it's over the set grow time interval, change fruit sprite OR call spawn fruit if grow stage is max.
    /// </summary>
    public void GrowFruit(bool firstSpawn)
    {
        // Stays null if growth has not yet reached any stage.
        Sprite fruitSprite = null;
        float timeSinceStart = GameUtil.DayScheduleManager._currentTime - _fruitGrowthData.growStartTime;

        //Without intermediate progress sprites, the fruits only appear once grown
        if (_fruitGrowthData.FruitData.progressSprites.Count <= 2)
        {
            if (_fruitGrowthData.growStartTime != 0 && timeSinceStart >= _fruitGrowthData.FruitData.growTime)
            {
                SpawnFruit(_fruitGrowthData.FruitData.fruit.sprite);
                _harvestInteractionResponse.gameObject.SetActive(true);
            }
        }
        //Pick the progress sprite matching the growth
        else
        {
            float multiplier = _fruitGrowthData.GetGrowthMultiplier(_fruitSpawnZone.gameObject);
            //Find fruit progress, last index is the grown fruit
            for (int i = 1; i < _fruitGrowthData.FruitData.progressSprites.Count; i++)
            {
                if (_fruitGrowthData.growStartTime != 0 && timeSinceStart * multiplier >= _fruitGrowthData.FruitData.growTime / i)
                {
                    fruitSprite = _fruitGrowthData.FruitData.progressSprites[_fruitGrowthData.FruitData.progressSprites.Count - i];

                    //We finished growing
                    if (i == 1)
                    {
                        // Only the final stage turns on harvesting.
                        _harvestInteractionResponse.gameObject.SetActive(true);
                    }
                    break;
                }
            }

            // Only the first spawn creates renderers. Later calls swap sprites on the existing
            // ones, so nothing shows if none were created.
            if (firstSpawn)
            {
                SpawnFruit(fruitSprite);
                return;
            }
            UpdateFruitSprite(fruitSprite);
        }

    }

    public void SetFruitHarvestedTime()
    {
        // Restarts growth from the current time. In this class, growStartTime becomes non-zero
        // only here.
        _fruitGrowthData.growStartTime = GameUtil.DayScheduleManager._currentTime;
    }

    /// <summary>
    /// Save the FruitGrowSaveData containing the metadata for the fruit creation, and progression growth.
    /// </summary>
    /// <returns></returns>
    public override byte[] Serialize()
    {
        return DataSerializer.Serialize<FruitGrowSaveData>(_fruitGrowthData);
    }


    public override void Deserialize(byte[] data)
    {
        _fruitGrowthData = DataSerializer.Deserialize<FruitGrowSaveData>(data);
        // A null result falls back to fresh data whose growth has not started.
        if (_fruitGrowthData == null)
        {
            _fruitGrowthData = new FruitGrowSaveData()
            {
                growStartTime = 0
            };
        }
        // Runs after the data is replaced so FruitData is re-read from the seed.
        Initialize();
    }

    public override void NewSerializable()
    {
        _fruitGrowthData = new FruitGrowSaveData()
        {
            growStartTime = 0
        };
        Initialize();
    }


}
