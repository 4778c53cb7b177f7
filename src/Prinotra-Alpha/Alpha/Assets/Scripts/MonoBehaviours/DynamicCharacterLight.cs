using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerLightDefine {
  public int layerOffset;
  public GameFlag requiredFlag;
  public SpriteRenderer lightObject;
  public float propagateBehindRatio;
  public bool preventPropagate;
}

/// <summary>
/// Places copies of each light sprite on successive LUT layers from the character's layer. Each
/// copy is faded by propagateBehindRatio per layer.
/// </summary>
public class DynamicCharacterLight : MonoBehaviour {
  public List<PlayerLightDefine> _playerLightDefines = new List<PlayerLightDefine>();
 
  private Dictionary<PlayerLightDefine, List<SpriteRenderer>> _spritePools = new Dictionary<PlayerLightDefine, List<SpriteRenderer>>();
  /// <summary>
  /// This sentinel makes the first Update refresh, unless the character starts exactly at z =
  /// -1000.
  /// </summary>
  private float _lastUsedZ = -1000f;
 
  private void Start() {
    GameUtil.LutManager.LutLayersChanged += OnLutDefineChanged;
    LevelTransitioner.GetInstance().LevelReady += UpdateDynamicLight;
  }
 
  private void OnDestroy() {
    GameUtil.LutManager.LutLayersChanged -= OnLutDefineChanged;
    LevelTransitioner.GetInstance().LevelReady -= UpdateDynamicLight;
  }
 
  private void OnValidate() {
    //sort light defined by layer offset -> to make sure we use the correct order
    _playerLightDefines.Sort((a, b) => {
      return b.layerOffset.CompareTo(a.layerOffset);
    });
  }
 
  /// <summary>
  /// Element 0 of each pool is the authored lightObject, and copies are cloned from it under the
  /// same parent. Entries from newSize onward are deactivated, so a size of 0 hides even the
  /// original.
  /// </summary>
  private void ResizeSpritePool(PlayerLightDefine lightDefine, int newSize) {
    if(!_spritePools.ContainsKey(lightDefine)) {
      _spritePools.Add(lightDefine, new List<SpriteRenderer>());
      _spritePools[lightDefine].Add(lightDefine.lightObject);
    }

    var pool = _spritePools[lightDefine];
    if(pool.Count < newSize) {
      for(var i=pool.Count; i<=newSize;i++) {
        pool.Add(Instantiate(pool[0], pool[0].transform.parent, true));
      }
    }
    
    for(var i=0;i<pool.Count;i++) {
      pool[i].gameObject.SetActive(i < newSize);
    }
  }
 
  private void Update() {
    // Refreshes only when z has changed and no level is loading. The LevelReady event covers the
    // refresh after loading.
    if(!LevelTransitioner.GetInstance().isLoading && transform.position.z != _lastUsedZ) {
      UpdateDynamicLight();
    }
  }
 
  public void OnLutDefineChanged() {
    if(LevelTransitioner.GetInstance().isLoading) return;
    UpdateDynamicLight();
  }
 
  public void UpdateDynamicLight() {
    _lastUsedZ = transform.position.z;
    var layers = GameUtil.LutManager.GetActiveCharacterLightLayers();
    var usedLutDefine = GameUtil.LutManager.GetUsedCameraLutDefine(transform.position.z);
    if(usedLutDefine == null) return;

    // This is -1 if the define's starting z is not among the active layers. The bounds check below
    // then shows no light.
    var currentLayerIdx = layers.FindIndex(p => p == usedLutDefine._startingZ);

    var maxLayersToShowFromStart = layers.Count; //we use this to keep track of up to which layer we have to show the light
    //for example the player is ahead of the street level, we first want to show normal light (the close one), then the light distances that pass street level
    //but stop once we reach the buildings (after the for loop the last _maxLayersToShowFromStart will contain the index for building) so that the buildings
    //are not lit by the street light. Otherwise the lights pass clear through the buildings. This allows us to block the light at layers that should overlap with
    //the light
    for(var i = 0; i<_playerLightDefines.Count; i++) {
      var lightDef = _playerLightDefines[i];

      if(lightDef.requiredFlag != GameFlag.NONE && !GameFlagManager.GetInstance().HasFlag(lightDef.requiredFlag)) {
        lightDef.lightObject.gameObject.SetActive(false);
        continue;
      }
      lightDef.lightObject.gameObject.SetActive(true);

      var targetLayerIdx = currentLayerIdx + lightDef.layerOffset;
      //if the light does not propagate, the maxLayerToShow is the same as the index where we start showing it
      if(lightDef.preventPropagate) {
        // A non-propagating define caps every later define at its own target layer.
        maxLayersToShowFromStart = targetLayerIdx;
      }

      var maxLightToShow = 0;
      if(targetLayerIdx >= 0 && targetLayerIdx < layers.Count) {
        // Example: with 6 layers, target index 2 and a ratio above 0, copies go on layers 2 to 5.
        // With a ratio of 0, only one copy is shown.
        maxLightToShow = lightDef.propagateBehindRatio > 0 ? maxLayersToShowFromStart - targetLayerIdx : 1;
      }

      ResizeSpritePool(lightDef, maxLightToShow);
      var pool = _spritePools[lightDef];
      var newPos = pool[0].transform.position;
      for(var j=0;j<maxLightToShow; j++) {
        // Each copy sits 0.5 units from its layer's z.
        newPos.z = layers[targetLayerIdx + j] + 0.5f;
        pool[j].transform.position = newPos;
        var newColor = pool[0].color;
        // Alpha falls geometrically. A ratio of 0.5 gives 1, 0.5 and 0.25 of the base alpha on
        // successive layers.
        newColor.a = newColor.a * Mathf.Pow(lightDef.propagateBehindRatio, j);
        pool[j].color = newColor;
      }
    }
  }
}
