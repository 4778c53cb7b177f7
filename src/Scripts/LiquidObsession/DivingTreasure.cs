/*
 * Collectable treasure that hands out loot in ordered stages, one stage per Collect call, and
 * deactivates its game object once the last stage is taken. The stage index is the only saved
 * state: Serialize and Deserialize store it, NewSerializable zeroes it, and OnEnable and
 * Deserialize both hide the object when the index has reached the stage count. Collecting also
 * sets the stage's game flag and toggles the configured objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DivingTreasure : SerializableObject
{
    [Tooltip("Reset state whenever the object is unloaded. This includes scene unloading and exiting the game.")]
    public bool _resetOnDestroy = false;

    public List<Stage> _stages = new List<Stage>();
    public List<GameObject> _enableOnCollect = new List<GameObject>();
    public List<GameObject> _disableOnCollect = new List<GameObject>();
    public ItemSpawner _spawner;

    private int _curLootIndex;

    private void OnEnable()
    {
        if (GetComponent<Collider2D>() == null)
        {
            Debug.LogError(gameObject.name + ": No collider on diving treasure", gameObject);
        }

        // Keeps the object hidden after re-enabling when all stages are already used; with an
        // empty stage list it hides straight away.
        if(_curLootIndex >= _stages.Count)
        {
            gameObject.SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        // Only when opted in; otherwise the index held at destruction is kept.
        if(_resetOnDestroy)
        {
            _curLootIndex = 0;
        }

        base.OnDestroy();
    }

    public List<ItemData> Collect()
    {
        // Callers must only collect while stages remain: an index at or past the count makes the
        // list indexer throw.
        Stage curStage = _stages[_curLootIndex];
        if(curStage.setOnCollect != GameFlag.NONE)
        {
            GameFlagManager.GetInstance().AddFlag(curStage.setOnCollect, false);
        }

        // Both object lists are applied on every collect, not only on the last stage.
        foreach (GameObject go in _enableOnCollect)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in _disableOnCollect)
        {
            go.SetActive(false);
        }
            
        _curLootIndex++;

        // Example with 3 stages: the third call reads stage 2, raises the index to 3 and
        // deactivates the object.
        if (_curLootIndex >= _stages.Count)
        {
            gameObject.SetActive(false);
        }
        
        // Uses the stage captured before the increment, so the loot is that of the stage just
        // collected.
        return curStage.loot.GetItemDatas();
    }

    public override byte[] Serialize()
    {
        var divingTreasureSaveDataInstance = new DivingTreasureSaveData
        {
            lootIndex = _curLootIndex,
        };
     
        return DataSerializer.Serialize<DivingTreasureSaveData>(divingTreasureSaveDataInstance);
    }

    public override void Deserialize(byte[] data)
    {
        var divingTreasureSaveDataInstance = DataSerializer.Deserialize<DivingTreasureSaveData>(data);
        _curLootIndex = divingTreasureSaveDataInstance.lootIndex;

        // Applies the loaded index right away instead of waiting for the next OnEnable.
        if (_curLootIndex >= _stages.Count)
        {
            gameObject.SetActive(false);
        }
    }

    public override void NewSerializable()
    {
        _curLootIndex = 0;
    }

    [System.Serializable]
    public struct Stage
    {
        public ItemCreator loot;
        public GameFlag setOnCollect;
    }
}
