/*
 * Registers a LUT texture as one of three extra post-process color-grading slots handled by
 * GameUtil.LutManager. Awake caches per-slot shader property IDs, takes the manager's LutGenerator
 * and hooks Convert to its BeforeRender event. OnEnable and OnDisable add and remove this
 * component through AddExtraLut and RemoveExtraLut. Convert turns the texture into a clamped 3D
 * LUT and derives its sampling scale and offset. SetupExtraLut writes these for a given slot into
 * a material or a command buffer. ConvertColor applies the same LUT to a single color on the CPU.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class AddPostProcessLut : MonoBehaviour {
    /// <summary>
    /// Property IDs per slot: index i holds the ID for the name with suffix i + 1, matching
    /// _extraKeywords by index.
    /// </summary>
    private int[] _extraLutOffsets = new int[3];
    private int[] _extraLutScales = new int[3];
    private int[] _extraLutIntensities = new int[3];
    private int[] _extraLutLightIntensities = new int[3];
    private int[] _extraLutTexs = new int[3];
    private readonly string[] _extraKeywords = {
        "EXTRA_LUT_ENABLED_1",
        "EXTRA_LUT_ENABLED_2",
        "EXTRA_LUT_ENABLED_3",
    };

    [FormerlySerializedAs("_lutTex2")]
    public Texture2D _lutTex;
    [Range(0f, 1f)]
    public float _intensity;
    public bool _useLightInformation;
    public bool _ignorePseudoInside;

    private float _scale;
    private float _offset;

    Texture3D converted3DLut;
    
    private LutGenerator _lutGenerator;

    private void Awake() {
        for (var i = 0; i < 3; ++i)
        {
            _extraLutOffsets[i] = Shader.PropertyToID(string.Format("_ExtraLutOffset{0}", i + 1));
            _extraLutScales[i] = Shader.PropertyToID(string.Format("_ExtraLutScale{0}", i + 1));
            _extraLutIntensities[i] = Shader.PropertyToID(string.Format("_ExtraLutIntensity{0}", i + 1));
            _extraLutLightIntensities[i] = Shader.PropertyToID(string.Format("_ExtraLutLightIntensity{0}", i + 1));
            _extraLutTexs[i] = Shader.PropertyToID(string.Format("_ExtraLutTex{0}", i + 1));
        }

        _lutGenerator = GameUtil.LutManager._lutGenerator;
        
        GameUtil.LutManager.BeforeRender += Convert;
    }

    void Convert()
    {
        // With zero intensity no conversion happens, and the previous 3D LUT, scale and offset are
        // kept.
        if (_intensity <= 0)
        {
            return;
        }

        _lutGenerator.ConvertSingleLut(_lutTex);
        converted3DLut = _lutGenerator.GetSingleLut(_lutTex);
        int dim = converted3DLut.width;
        converted3DLut.wrapMode = TextureWrapMode.Clamp;
        // Maps a 0..1 coordinate onto texel centers. For dim 16, scale is 15/16 = 0.9375 and
        // offset is 1/32 = 0.03125, so c * scale + offset puts 0 at 0.03125 and 1 at 0.96875.
        _scale = (dim - 1) / (1.0f * dim);
        _offset = 1.0f / (2.0f * dim);
    }
        

    void OnDestroy()
    {
        converted3DLut = null;
        // The manager may already be destroyed here, which Unity's bool check reports as false.
        if (GameUtil.LutManager)
        {
            GameUtil.LutManager.BeforeRender -= Convert;
        }
    }

    void OnEnable()
    {
        GameUtil.LutManager.AddExtraLut(this);
    }

    void OnDisable()
    {
        GameUtil.LutManager.RemoveExtraLut(this);
    }

    public Color ConvertColor(Color color)
    {
        // If the generator has no cached LUT for this texture, the color is returned unchanged.
        LutGenerator.CachedLut lut = _lutGenerator.GetCachedLut(_lutTex);
        if (lut == null)
        {
            return color;
        }

        int lutSize = lut.texture3D.width;
        // Flattened cube index with red varying fastest, then green, then blue; components are
        // expected in 0..1. For size 16 and color (1, 0, 0.5) the index is 15 + 0 + 8 * 256 =
        // 2063, since RoundToInt rounds 7.5 to the even 8.
        int colorIndex = Mathf.RoundToInt(color.r * (lutSize - 1)) + Mathf.RoundToInt(color.g * (lutSize - 1)) * lutSize + Mathf.RoundToInt(color.b * (lutSize - 1)) * lutSize * lutSize;
        Color lutColor = lut.colorArray[colorIndex];
        
        return Color.Lerp(color, lutColor, _intensity);
    }
    
    #region Extra Post Process
    
    public void SetupExtraLut(Material material, int index)
    {
        material.SetFloat(_extraLutOffsets[index], _offset);
        material.SetFloat(_extraLutScales[index], _scale);
        material.SetFloat(_extraLutIntensities[index], _intensity);
        material.SetTexture(_extraLutTexs[index], converted3DLut);
        // Turns on this slot's keyword and turns off those of all lower slots. When slots are set
        // up in ascending order, only the highest slot's keyword stays on.
        material.EnableKeyword(_extraKeywords[index]);
        for (int prevLutIndex = 0; prevLutIndex < index; prevLutIndex++)
        {
            material.DisableKeyword(_extraKeywords[prevLutIndex]);
        }
        material.SetFloat(_extraLutLightIntensities[index], _useLightInformation ? 1.0f : 0.0f);
    }

    /// <summary>
    /// Same values as the material overload, set as globals that take effect when the command
    /// buffer executes.
    /// </summary>
    public void SetupExtraLut(CommandBuffer commandBuffer, int index)
    {
        commandBuffer.SetGlobalFloat(_extraLutOffsets[index], _offset);
        commandBuffer.SetGlobalFloat(_extraLutScales[index], _scale);
        commandBuffer.SetGlobalFloat(_extraLutIntensities[index], _intensity);
        commandBuffer.SetGlobalTexture(_extraLutTexs[index], converted3DLut);
        commandBuffer.EnableShaderKeyword(_extraKeywords[index]);
        for (int prevLutIndex = 0; prevLutIndex < index; prevLutIndex++)
        {
            commandBuffer.DisableShaderKeyword(_extraKeywords[prevLutIndex]);
        }
        commandBuffer.SetGlobalFloat(_extraLutLightIntensities[index], _useLightInformation ? 1.0f : 0.0f);
    }
    #endregion
}
