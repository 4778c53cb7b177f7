/*
 * Ticks every registered wave sprite from one Update loop, so the sprites do not each run their
 * own Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_OceanWaveUpdater : MonoBehaviour {
    [System.NonSerialized]
    public List<FX_OceanWaveSprite> _waveScriptList;

    public void AddWave(FX_OceanWaveSprite wave) {
        if (_waveScriptList == null) {
            // The list is created on the first registration, with room for 400 waves before it
            // grows. Until then, Update returns at once.
            _waveScriptList = new List<FX_OceanWaveSprite>(400);
        }
        _waveScriptList.Add(wave);
    }

    void Update () {
        if (_waveScriptList == null) {
            return;
        }
        for (int i = 0; i < _waveScriptList.Count; i++) {
            _waveScriptList[i].UpdateWave();
        }        
    }
}
