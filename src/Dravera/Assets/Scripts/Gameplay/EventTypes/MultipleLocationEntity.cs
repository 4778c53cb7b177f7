/*
 * Keeps a limited, rotating set of child nav entities active and restores that set from the save.
 * The save data holds one active flag per entry of _possibleEntities, in the same order, plus the
 * last spawn time and the last activated index. NewSerializable or Deserialize must create
 * _saveData before either event handler runs, because both handlers read it without a null check.
 * Opening the map spawns entities for the game time that has passed, and the configured game event
 * blocks every active entity. SetupEntities then turns the saved flags into each entity's blocked
 * state, capped at _maxActiveEntities.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;

public class MultipleLocationEntity : SerializableObject
{
    /// <summary>
    /// When true, Awake replaces the list with every BlockableNavEntity in the children, so the
    /// saved flags follow the order of the child components.
    /// </summary>
    public bool _autoFetchPossibleEntities = true;
    public bool _avoidReusingLastActivatedEntity = true;
    public List<BlockableNavEntity> _possibleEntities = new List<BlockableNavEntity>();
    [Tooltip("In ingame hours")]
    public float _spawnTime = 12;
    public int _maxActiveEntities = 5;
    /// <summary>
    /// Forced entities count toward this number, and NewSerializable picks only the remainder at
    /// random.
    /// </summary>
    public int _initialActiveEntitiesCount = 3;
    public List<BlockableNavEntity> _forceInitialActiveEntity = new List<BlockableNavEntity>();

    public GameEventType _disableOnGameEvent;

    MultipleLocationEntitySaveData _saveData;

    #region Unity Lifecycle
    
    void OnEnable()
    {
        GameUtil.EventManager.SubscribeToEvent(_disableOnGameEvent, OnGameEvent);
        GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_OPENED, OnMapOpened);
    }

    void OnDisable()
    {
        GameUtil.EventManager.UnsubscribeToEvent(_disableOnGameEvent, OnGameEvent);
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_OPENED, OnMapOpened);
    }

    #endregion

    protected virtual void OnGameEvent(GameEventType eventType, IGameEventParams param)
    {
        DisableAllActiveEntities();
    }

    void OnMapOpened(GameEventType eventType, IGameEventParams param)
    {
        TrySpawnEntities();
    }

    protected override void Awake()
    {
        if (_autoFetchPossibleEntities)
            _possibleEntities = new List<BlockableNavEntity>(GetComponentsInChildren<BlockableNavEntity>());

        base.Awake();
    }

    protected void DisableAllActiveEntities()
    {
        // Resizing keeps entityStates the same length as _possibleEntities, so the index loop
        // below stays in range.
        if (_saveData.entityStates.Count != _possibleEntities.Count)
            GameUtil.ResizeStructList(_saveData.entityStates, _possibleEntities.Count);

        //If we are deactivating last entity, we want the timer to set back to zero
        if (nbActivatedEntities >= _maxActiveEntities)
            _saveData.lastSpawnTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);

        // deactivate all entities
        for (int i = 0; i < _possibleEntities.Count; i++)
        {
            if (_possibleEntities[i].isActive)
            {
                _possibleEntities[i].Terminate();
                // Blocking the entity removes it from nbActivatedEntities, and the cleared flag
                // makes TrySpawnEntities treat it as available again.
                _possibleEntities[i].blocked = true;
                _saveData.entityStates[i] = false;
                _saveData.lastActivatedIndex = i; //We store that last entity - if next spawn count is one, we can avoid to reactive a disabled entity
            }
        }
    }

    /// <summary>
    /// Counts unblocked entities, not isActive ones, so the count reflects the last SetupEntities
    /// or DisableAllActiveEntities pass.
    /// </summary>
    int nbActivatedEntities
    {
        get
        {
            int n = 0;
            for (int i = 0; i < _possibleEntities.Count; i++)
            {
                if (!_possibleEntities[i].blocked)
                    n++;
            }
            return n;
        }
    }

    void SetupEntities()
    {
        int activatedCount = 0;

        if (_saveData.entityStates == null)
            _saveData.entityStates = new List<bool>();

        if (_saveData.entityStates.Count != _possibleEntities.Count)
            GameUtil.ResizeStructList(_saveData.entityStates, _possibleEntities.Count);

        // Once the cap is reached, every later entity in list order is blocked and its saved flag
        // is cleared. For example, with a cap of 5 and seven true flags, the last two are turned
        // off.
        bool enough = false;
        for (int i = 0; i < _possibleEntities.Count; i++)
        {
            //Activate only if enough is false and entity should be active
            _possibleEntities[i].blocked = enough || !_saveData.entityStates[i];
            if (!_possibleEntities[i].blocked)
            {
                activatedCount++;
                if (activatedCount >= _maxActiveEntities)
                    enough = true;
            }
            else
                _saveData.entityStates[i] = false; //If entity can not be used, should not be active
        }
    }

    public void SkipCooldown()
    {
        // Moves the last spawn exactly one interval back, so the next map open passes the time
        // check. For example, at time 30 with a 12-hour interval, lastSpawnTime becomes 18.
        _saveData.lastSpawnTime = GameUtil.DayScheduleManager._currentTime - _spawnTime;
    }

    void TrySpawnEntities()
    {
        if (_saveData.entityStates.Count != _possibleEntities.Count)
            GameUtil.ResizeStructList(_saveData.entityStates, _possibleEntities.Count);

        //Instead of spawning an entity until spawn time difference is reached,
        //we directly select an active number, and assume all entities should have spawned by then
        List<int> availableEntities = new List<int>();
        for (int i = 0; i < _possibleEntities.Count; i++)
        {
            if (!_saveData.entityStates[i])
                availableEntities.Add(i);
        }

        // Removes the matching value, not the position, so nothing is removed while the index is
        // still -1. A lone available entity can still be reused.
        if (_avoidReusingLastActivatedEntity && availableEntities.Count > 1)
            availableEntities.Remove(_saveData.lastActivatedIndex);

        availableEntities.Shuffle();
        // Each full interval that has passed activates one entity. lastSpawnTime moves forward by
        // the interval rather than to the current time, so leftover time carries over. For
        // example, 30 hours elapsed with a 12-hour interval gives two spawns and leaves 6 hours.
        // This loop has no cap; SetupEntities enforces _maxActiveEntities afterwards.
        while (GameUtil.DayScheduleManager._currentTime - _saveData.lastSpawnTime >= _spawnTime && availableEntities.Count > 0)
        {
            _saveData.lastSpawnTime += _spawnTime;

            // The list is shuffled, so taking from the end picks a random entity.
            int index = availableEntities[availableEntities.Count - 1];
            availableEntities.RemoveAt(availableEntities.Count - 1);

            _saveData.entityStates[index] = true;
            _saveData.lastActivatedIndex = index;
        }

        SetupEntities();
    }


    #region Save System

    class MultipleLocationEntitySaveData
    {
        public float lastSpawnTime;
        public List<bool> entityStates = new List<bool>();
        /// <summary>
        /// -1 means no entity has been activated yet.
        /// </summary>
        public int lastActivatedIndex = -1;
    }

    public override void Deserialize(byte[] data)
    {
        _saveData = DataSerializer.Deserialize<MultipleLocationEntitySaveData>(data);

        SetupEntities();
    }

    public override void NewSerializable()
    {
        _saveData = new MultipleLocationEntitySaveData();
        // The spawn cooldown starts when the save is created.
        _saveData.lastSpawnTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);

        List<int> possibleIndexes = new List<int>();
        //For every index not forced, we add it to possibleIndexes, and add it to our save. It is the entity state (active or not)
        for (int i = 0; i < _possibleEntities.Count; i++)
        {
            if (_forceInitialActiveEntity.Contains(_possibleEntities[i]))
            {
                _saveData.entityStates.Add(true);
                continue;
            }

            possibleIndexes.Add(i);
            _saveData.entityStates.Add(false);
        }

        possibleIndexes.Shuffle();
        //Composition of forced entities then random unforced set to activate
        for (int i = 0; i < Mathf.Min(possibleIndexes.Count, _initialActiveEntitiesCount - _forceInitialActiveEntity.Count); i++)
            _saveData.entityStates[possibleIndexes[i]] = true;

        // Forced and random picks together can exceed _maxActiveEntities, and SetupEntities trims
        // them.
        SetupEntities();
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_saveData);
    }

    #endregion
}
