/*
 * Reports a collected bolt to the spawner's progress counter when counting is enabled.
 */
using System;
using UnityEngine;

public class StormCollectible : MonoBehaviour
{
    [NonSerialized]
    public StormSpawner _spawner;
    
    public void BoltCollected()
    {
        if(_spawner._countProgress && _spawner._progressCounter != null)
            _spawner._progressCounter.ItemCollected();
    }
}
