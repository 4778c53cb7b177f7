/*
 * Rebuilds the PaletteSwap children of this object from the sprite textures used under _target.
 * Create first destroys every child, keeping each old palette's fromColor to toColor pairs by
 * child name. It then groups renderers that use either material by sprite texture and makes one
 * PaletteSwap child per texture. Each palette's colours are filled from the saved pairs or from
 * defaults read out of _colorRef. Finally, each renderer is switched to the swap material and a
 * UsePaletteSwap pointing at that palette is attached or updated.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;


public class CreatePaletteSwapsFromAssets : SerializedMonoBehaviour {
  public string _paletteGroup = "Default";
  public int _minNumberPixels = 20; //the higher this number, the smaller the palette swaps will be
  public float _hueStep = 10f;
  public GameObject _target;
  public string _requiredPrefix;
  public Texture2D _colorRef;
  public int _colorRefPixelOffset = 150;
  public bool _removeColorsNotInRef = true;
  /// <summary>
  /// Keys are colours after PaletteSwap.MaxColorSV, so lookups only match parsed palette colours
  /// that share that normalisation; the map is rebuilt on every Create.
  /// </summary>
  public Dictionary<Color, Color> _defaultColors = new Dictionary<Color, Color>();

  public Material _materialToSwapFrom;
  public Material _colorSwapMaterial;

  /// <summary>
  /// Names the group after this GameObject and keeps an existing PaletteSwapGroup in step with it.
  /// </summary>
  public void Reset() {
    _paletteGroup = gameObject.name;
    var pg = gameObject.GetComponent<PaletteSwapGroup>();
    if(pg) pg._group = _paletteGroup;
  }

  public void Create() {
    var fromColorSwapsPerGroup = new Dictionary<string, Dictionary<Color, Color> >();
    // Always removes child 0 until none is left; Dictionary.Add throws if one child name ends up
    // with the same fromColor twice.
    while(transform.childCount > 0) {
      var oldPalette = transform.GetChild(0).gameObject.GetComponent<PaletteSwap>();
      if(oldPalette) {
        if(!fromColorSwapsPerGroup.ContainsKey(oldPalette.gameObject.name)) {
          fromColorSwapsPerGroup.Add(oldPalette.gameObject.name, new Dictionary<Color, Color>());
        }
        var fromColorSwap = fromColorSwapsPerGroup[oldPalette.gameObject.name];
        foreach(var swap in oldPalette._paletteSwaps) {
          fromColorSwap.Add(swap.fromColor, swap.toColor);
        }
      }
      DestroyImmediate(transform.GetChild(0).gameObject);
    }

    var palettes = new Dictionary<Texture, List<Renderer> >();

    // Without _colorRef this is empty, so no colour gets a default and nothing is removed below.
    _defaultColors = _colorRef != null ? ParseDefaultColor(_colorRef) : new Dictionary<Color, Color>();

    //Fetch or create the palette swap group
    var swapGroup = _target.GetComponent<PaletteSwapGroup>();
    if(swapGroup == null) {
      swapGroup = _target.AddComponent<PaletteSwapGroup>();
    }
    swapGroup._group = _paletteGroup;

    // Both _target and this object end up with a PaletteSwapGroup carrying the same group name;
    // the variable is reused for the second one.
    swapGroup = gameObject.GetComponent<PaletteSwapGroup>();
    if(swapGroup == null) {
      swapGroup = gameObject.AddComponent<PaletteSwapGroup>();
    }

    if(gameObject.GetComponent<PaletteSwapOverview>() == null) {
      gameObject.AddComponent<PaletteSwapOverview>();
    }

    swapGroup._group = _paletteGroup;

    var paletteSwapRenderers = _target.GetComponentsInChildren<Renderer>(true);
    foreach(var renderer in paletteSwapRenderers) {
      // Renderers already on the swap material are included, so running Create again finds the
      // same renderers.
      if(renderer.sharedMaterial == _colorSwapMaterial || renderer.sharedMaterial == _materialToSwapFrom) {
        // Only SpriteRenderers with a sprite yield a texture; any other renderer is skipped.
        var swapTex = GetBestTexture(renderer);
        if(swapTex == null) continue;

        if(String.IsNullOrEmpty(_requiredPrefix) || swapTex.name.StartsWith(_requiredPrefix)) {
          if(!palettes.ContainsKey(swapTex)) {
            palettes.Add(swapTex, new List<Renderer>());
          }
          palettes[swapTex].Add(renderer);
        }
      }
    }

    foreach(var palette in palettes) {
      var texture = palette.Key;
      var rendererForTexture = palette.Value;

      // Create the palette object
      // Disable first to prevent Awake()'s GenerateFromTexture call
      gameObject.SetActive(false);
      var paletteObject = GameUtil.CreateGameObject(transform, palette.Key.name);
      var paletteSwap = paletteObject.AddComponent<PaletteSwap>();
      paletteObject.tag = "Palette";
      paletteSwap._paletteSwapLabel = paletteSwap.gameObject.name;
      paletteSwap._colorHueStep = _hueStep;
      paletteSwap._minNbPixels = _minNumberPixels;
      gameObject.SetActive(true);

      // Fills _paletteSwaps from the texture, using the hue step and minimum pixel count set just
      // above.
      paletteSwap.ParseImageForColor(texture);

      // Children are named after the texture, so saved colours carry over only when the texture
      // name is unchanged.
      var fromColorToColors = fromColorSwapsPerGroup.ContainsKey(paletteSwap.gameObject.name) ? fromColorSwapsPerGroup[paletteSwap.gameObject.name] : null;
      HashSet<ColorSwap> deleteSwaps = new HashSet<ColorSwap>();
      foreach(var swap in paletteSwap._paletteSwaps) {
        // A saved toColor from the old child wins over the reference default; colours missing from
        // the reference are dropped only when a reference exists and _removeColorsNotInRef is set.
        if(_defaultColors.ContainsKey(swap.fromColor)) {
          swap.toColor = fromColorToColors != null && fromColorToColors.ContainsKey(swap.fromColor) ? fromColorToColors[swap.fromColor] : _defaultColors[swap.fromColor];
        } else if(_colorRef != null && _removeColorsNotInRef) {
          deleteSwaps.Add(swap);
        }
      }
      // Removal waits until after the loop because changing a list inside its own foreach throws.
      foreach(var swap in deleteSwaps) {
        paletteSwap._paletteSwaps.Remove(swap);
      }

      foreach(var renderer in rendererForTexture) {
        renderer.sharedMaterial = _colorSwapMaterial;

        var paletteSwapCapture = renderer.gameObject.GetComponent<UsePaletteSwap>();
        if(paletteSwapCapture == null) paletteSwapCapture = renderer.gameObject.AddComponent<UsePaletteSwap>();
        paletteSwapCapture._paletteName = palette.Key.name;
        paletteSwapCapture._useSwapGroup = true;
        // Called by hand so the new palette name and group flag take effect right away.
        paletteSwapCapture.OnValidate();
      }
    }
  }

  private Texture GetBestTexture(Renderer renderer) {
    var sr = renderer.gameObject.GetComponent<SpriteRenderer>();
    if(sr && sr.sprite != null) {
      return sr.sprite.texture;
    }
    return null;
  }

  //first try palette in _colorRef
  private Dictionary<Color, Color> ParseDefaultColor(Texture tex) {
    // Scans each row from the left, skipping black pixels without resetting the run. When one
    // colour shows up 22 times with no other non-black colour between, its normalised colour maps
    // to the pixel _colorRefPixelOffset further along, and the row ends there. Earlier rows win on
    // duplicate keys.
    var ret = new Dictionary<Color, Color>();
    var colors = GameUtil.CreateTempTexture(tex).GetPixels();
    for(var i=0; i<tex.height; i++) {
      var lastColor = Color.black;
      var count = 0;
      for(var j=0; j<tex.width; j++) {
        var color = colors[j + i * tex.width];
        if(color == Color.black) continue;
        var toColor = color;
        toColor = PaletteSwap.MaxColorSV(toColor, _hueStep, 0);

        if(color == lastColor) {
          count++;
          if(count > 20) {
            if(!ret.ContainsKey(toColor)) {
              // The index is flat, so an offset past the row end reads from the next row, and one
              // past the array end throws.
              ret.Add(toColor, colors[j + i * tex.width + _colorRefPixelOffset]);
            }
            break;
          }
        } else {
          count = 0;
          lastColor = color;
        }
      }
    }
    return ret;
  }
}
