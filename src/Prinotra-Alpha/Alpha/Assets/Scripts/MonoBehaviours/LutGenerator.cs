/*
 * Turns 2D strip LUT textures into 3D lookup textures and feeds them to shaders. Convert stacks
 * two LUTs into one Texture3D of double depth and makes it active. ConvertSingleLut only caches a
 * single-LUT texture for GetSingleLut and GetCachedLut. Both cache by texture hash, and entries
 * idle for longer than _cacheLifetime seconds are destroyed whenever a new LUT is built. UpdateLut
 * must run before the Apply methods, since it computes the scale, offset, intensity and light
 * modifier they push. ConvertColor repeats the blend on the CPU from the stored colour array.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;


public class LutGenerator {

  /// <summary>
  /// Unity's bool test is false for a destroyed object, so when this came from the cache and
  /// ClearLutCache already destroyed it, it is not destroyed a second time.
  /// </summary>
  public Texture3D converted3DLut;
  public int _basedOnHash1;
  public int _basedOnHash2;
  public float intensity;
  /// <summary>
  /// Multiplied into intensity by UpdateLut; ConvertColor uses raw intensity without it.
  /// </summary>
  public float intensityBias = 1.0f;

  public int lutCacheSize {
    get { return _lutCache.Count; }
  }

  /// <summary>
  /// Flat colour array matching converted3DLut, indexed as red plus green times width plus blue
  /// times width squared.
  /// </summary>
  private Color[] _lutColors;
  public float _cacheLifetime = 1f;
  private Dictionary<int, CachedLut> _lutCache = new Dictionary<int, CachedLut>();

  public class CachedLut {
    public float lastAccessTime;
    public Texture3D texture3D;
    public Color[] colorArray;
  }

  private int _scaleId = Shader.PropertyToID("_Scale");
  private int _offsetId = Shader.PropertyToID("_Offset");
  private int _clutTexId = Shader.PropertyToID("_ClutTex");
  private int _intensityId = Shader.PropertyToID("_Intensity");
  private int _lightModifierId = Shader.PropertyToID("_LightModifier");
  private float _scale;
  private float _offset;
  private float _intensity;
  private float _lightModifier;

  private void CleanUnusedLut() {
    // Keys are gathered first because removing entries while enumerating the dictionary throws.
    var cleanUpKeys = new List<int>();
    foreach(var kvp in _lutCache) {
      //clean up after 1 second if the Lut is not used
      if(Time.unscaledTime - kvp.Value.lastAccessTime > _cacheLifetime) {
        cleanUpKeys.Add(kvp.Key);
      }
    }

    foreach(var cleanUpKey in cleanUpKeys) {
      var cachedLut = _lutCache[cleanUpKey];
      _lutCache.Remove(cleanUpKey);
      UnityEngine.Object.DestroyImmediate(cachedLut.texture3D);
    }
  }

  public void ClearLutCache() {
    foreach(var kvp in _lutCache) {
      if(kvp.Value.texture3D != null) {
        UnityEngine.Object.DestroyImmediate(kvp.Value.texture3D);
      }
    }
    _lutCache.Clear();

    if(converted3DLut) {
      UnityEngine.Object.DestroyImmediate(converted3DLut);
    }
    converted3DLut = null;
    _lutColors = null;
  }

  /// <summary>
  /// Builds a 16x16x32 texture whose two halves are both identity, so ConvertColor returns the
  /// nearest grid colour at any intensity.
  /// </summary>
  public void SetIdentityLut() {
    var dim = 16;
    var newC = new Color[dim * dim * dim * 2];
    // Maps grid index to 0..1; for example, i = 15 gives 1.0 and i = 0 gives 0.
    var invDim = 1f / (dim - 1f);
    var numOffset = dim * dim * dim;
    for(var i = 0; i < dim; i++) {
      for(var j = 0; j < dim; j++) {
        for(var k = 0; k < dim; k++) {
          newC[i + (j * dim) + (k * dim * dim)] = new Color((i * 1.0f) * invDim, (j * 1.0f) * invDim, (k * 1.0f) * invDim, 1.0f);
          newC[numOffset + i + (j * dim) + (k * dim * dim)] = new Color((i * 1.0f) * invDim, (j * 1.0f) * invDim, (k * 1.0f) * invDim, 1.0f);
        }
      }
    }

    if(converted3DLut) {
      UnityEngine.Object.DestroyImmediate(converted3DLut);
    }

    converted3DLut = new Texture3D(dim, dim, dim * 2, TextureFormat.ARGB32, false);
    converted3DLut.SetPixels(newC);
    converted3DLut.Apply();
    _lutColors = newC;
  }

  /// <summary>
  /// A strip of N slices, each N by N, is N squared wide and N high, so 256 by 16 passes and 256 by
  /// 15 fails.
  /// </summary>
  public bool ValidDimensions(Texture2D tex2d) {
    if(!tex2d) return false;
    var h = tex2d.height;
    if(h != Mathf.FloorToInt(Mathf.Sqrt(tex2d.width))) {
      return false;
    }
    return true;
  }

  private int GetTexturePairHashCode(Texture2D temp2DTex1, Texture2D temp2DTex2) {
    // Argument order matters, so (A, B) and (B, A) give different cache keys.
    return (unchecked(17 * 23) + temp2DTex1.GetHashCode()) * 23 + temp2DTex2.GetHashCode();
  }

  public void Convert(Texture2D temp2DTex1, Texture2D temp2DTex2, bool applyResult = true) {

    if(temp2DTex1 && temp2DTex2) {
      var hash = GetTexturePairHashCode(temp2DTex1, temp2DTex2);
      if(_lutCache.ContainsKey(hash)) {
        // With applyResult false a hit only refreshes the access time, which lets callers keep a
        // pair warm without activating it.
        if(applyResult) {
          converted3DLut = _lutCache[hash].texture3D;
          _lutColors = _lutCache[hash].colorArray;
        }
        _lutCache[hash].lastAccessTime = Time.unscaledTime;
        return;
      }
      // Stale entries are evicted only on a miss, just before a new texture is made.
      CleanUnusedLut();

      var lutSize = temp2DTex1.height;

      if(!ValidDimensions(temp2DTex1)) {
        Debug.LogWarning("The given 2D texture " + temp2DTex1.name + " cannot be used as a 3D LUT.");
        return;
      }

      if(!ValidDimensions(temp2DTex2)) {
        Debug.LogWarning("The given 2D texture " + temp2DTex2.name + " cannot be used as a 3D LUT.");
        return;
      }

      var c1 = temp2DTex1.GetPixels();
      var c2 = temp2DTex2.GetPixels();
      var newC = new Color[c1.Length + c2.Length];

      for(var i = 0; i < lutSize; i++) {
        for(var j = 0; j < lutSize; j++) {
          for(var k = 0; k < lutSize; k++) {
            // Green is flipped vertically. Texel (i, j, k) reads strip pixel x = k*N + i, y =
            // N-1-j, so with N = 16, texel (1, 0, 2) reads x = 33, y = 15.
            var j_ = lutSize - j - 1;
            newC[i + (j * lutSize) + (k * lutSize * lutSize)] = c1[(k * lutSize) + i + (j_ * lutSize * lutSize)];
            // The second LUT fills depth slices N to 2N-1, after all of the first LUT's colours.
            newC[c1.Length + i + (j * lutSize) + (k * lutSize * lutSize)] = c2[(k * lutSize) + i + (j_ * lutSize * lutSize)];
          }
        }
      }

      var conv = new Texture3D(lutSize, lutSize, lutSize * 2, TextureFormat.ARGB32, false);
      conv.SetPixels(newC);
      conv.Apply();

      var cachedLut = new CachedLut() {
        colorArray = newC,
        lastAccessTime = Time.unscaledTime,
        texture3D = conv,
      };
      // Cannot collide, because a hit for this hash returned earlier.
      _lutCache.Add(hash, cachedLut);

      if(applyResult) {
        converted3DLut = conv;
        _lutColors = newC;
      }
    } else {
      Debug.LogError("Couldn't color correct with 3D LUT texture. Image Effect will be disabled.");
    }
  }

  public void ConvertSingleLut(Texture2D temp2DTex) {
    if(temp2DTex) {
      // Keyed by one texture's hash in the same cache as pairs; converted3DLut is left untouched.
      var hash = temp2DTex.GetHashCode();
      if(!_lutCache.ContainsKey(hash)) {
        CleanUnusedLut();

        var lutSize = temp2DTex.height;

        if(!ValidDimensions(temp2DTex)) {
          Debug.LogWarning("The given 2D texture " + temp2DTex.name + " cannot be used as a 3D LUT.");
          return;
        }

        var c1 = temp2DTex.GetPixels();
        var newColors = new Color[c1.Length];

        for(var i = 0; i < lutSize; i++) {
          for(var j = 0; j < lutSize; j++) {
            for(var k = 0; k < lutSize; k++) {
              var j_ = lutSize - j - 1;
              newColors[i + (j * lutSize) + (k * lutSize * lutSize)] = c1[(k * lutSize) + i + (j_ * lutSize * lutSize)];
            }
          }
        }

        var conv = new Texture3D(lutSize, lutSize, lutSize, TextureFormat.ARGB32, false);
        conv.SetPixels(newColors);
        conv.Apply();

        var cachedLut = new CachedLut() {
          colorArray = newColors,
          lastAccessTime = Time.unscaledTime,
          texture3D = conv,
        };
        _lutCache.Add(hash, cachedLut);
      } else {
        _lutCache[hash].lastAccessTime = Time.unscaledTime;
      }
    } else {
      Debug.LogError("Couldn't color correct with 3D LUT texture. Image Effect will be disabled.");
    }
  }

  //During CSO, there is no access to GPU memory on the CPU. Therefore we calculate this color transformation (the value of the LUT Texture) on the CPU
  public Color ConvertColor(Color color) {
    // With no active LUT the colour passes through unchanged.
    if(converted3DLut == null) return color;
    var lutWidth = converted3DLut.width;

    // Picks the nearest texel; with width 16, colour (1, 0, 0.5) gives 15 + 0 + 8*256 = 2063.
    int index = Mathf.RoundToInt(color.r * (lutWidth - 1)) +
                Mathf.RoundToInt(color.g * (lutWidth - 1)) * lutWidth +
                Mathf.RoundToInt(color.b * (lutWidth - 1)) * lutWidth * lutWidth;

    var end = _lutColors[index];
    var start = _lutColors[(_lutColors.Length / 2) + index];

    // Intensity 0 gives the first LUT's colour and 1 gives the second's.
    return Color.Lerp(end, start, intensity);
  }

  public CachedLut GetCachedLut(Texture2D tex) {
    // A null texture throws here, unlike GetSingleLut.
    var hash = tex.GetHashCode();
    if(_lutCache.ContainsKey(hash)) {
      return _lutCache[hash];
    }
    return null;
  }

  public Texture3D GetSingleLut(Texture2D tex) {
    if(tex == null) return null;
    var hash = tex.GetHashCode();
    if(_lutCache.ContainsKey(hash)) {
      return _lutCache[hash].texture3D;
    }
    return null;
  }

  public void UpdateLut(float lightModifier) {
    if(converted3DLut == null) {
      SetIdentityLut();
    }

    int dim = converted3DLut.width;
    converted3DLut.wrapMode = TextureWrapMode.Clamp;

    // Maps 0..1 onto texel centres; for dim 16, scale 0.9375 and offset 0.03125 send 0 to 0.03125
    // and 1 to 0.96875.
    _scale = (dim - 1) / (1.0f * dim);
    _offset = 1.0f / (2.0f * dim);
    _intensity = intensity * intensityBias;
    _lightModifier = lightModifier;
  }

  /// <summary>
  /// Pushes whatever UpdateLut last computed, so values are zero if it has not run.
  /// </summary>
  public void ApplyLutToMaterial(Material material) {
    material.SetFloat(_scaleId, _scale);
    material.SetFloat(_offsetId, _offset);
    material.SetTexture(_clutTexId, converted3DLut);
    material.SetFloat(_intensityId, _intensity);
    material.SetFloat(_lightModifierId, _lightModifier);
  }

  /// <summary>
  /// The same values as globals, set when the command buffer executes.
  /// </summary>
  public void ApplyLutGlobally(CommandBuffer commandBuffer) {
    commandBuffer.SetGlobalFloat(_scaleId, _scale);
    commandBuffer.SetGlobalFloat(_offsetId, _offset);
    commandBuffer.SetGlobalTexture(_clutTexId, converted3DLut);
    commandBuffer.SetGlobalFloat(_intensityId, _intensity);
    commandBuffer.SetGlobalFloat(_lightModifierId, _lightModifier);
  }

  /// <summary>
  /// Uses separate property names, so this LUT can be bound alongside the main one.
  /// </summary>
  public void ApplyPseudoInsideLut(CommandBuffer commandBuffer) {
    commandBuffer.SetGlobalFloat("_PseudoInsideLutScale", _scale);
    commandBuffer.SetGlobalFloat("_PseudoInsideLutOffset", _offset);
    commandBuffer.SetGlobalTexture("_PseudoInsideLut", converted3DLut);
    commandBuffer.SetGlobalFloat("_PseudoInsideLutIntensity", _intensity);
    commandBuffer.SetGlobalFloat("_PseudoInsideLutLightModifier", _lightModifier);
  }
}
