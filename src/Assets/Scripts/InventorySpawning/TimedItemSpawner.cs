/*
 * While active, waits a random span drawn from the period range, then spawns the creator's current
 * item group, and repeats. The coroutine starts on enable only when a creator is set, and
 * disabling stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedItemSpawner : ItemSpawner
{
    public ValueRange _spawnPeriod;
    public TimeMode _timeMode;
    public ItemCreator _itemCreator;

    private void OnDisable() => StopAllCoroutines();

    private void OnEnable()
    {
        if (_itemCreator)
        {
            StartCoroutine(SpawnCoroutine());
        }
    }

    private IEnumerator SpawnCoroutine()
    {
        while (gameObject.activeInHierarchy)
        {
            // A new random span is drawn for each cycle and counted from the end of the previous
            // wait.
            var spawnTime = GameUtil.GetCurrentTime(_timeMode) + _spawnPeriod.random;
            yield return new WaitUntil(() => GameUtil.GetCurrentTime(_timeMode) >= spawnTime);
            var items = _itemCreator.GetItemDatas();
            if (items != null)
            {
                SpawnGroup(items);
            }
        }
    }
}
