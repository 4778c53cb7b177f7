/*
 * Keeps the water shader's settings as serialized fields and copies each of them to a global
 * shader property of the same meaning in UpdateShaderData. That copy runs on enable and otherwise
 * only when some caller invokes UpdateShaderData again. Changing a field at runtime has no visible
 * effect until that call, because the globals are copies and do not track the fields.
 */
using UnityEngine;

// The water's shader settings (reflection, noise, colours, textures): sequences and LUT changes set them,
// the CameraLutLayerManager sets the reflection's bounds and pushes them all to the shaders' globals.
public class WaterShaderDataManager : MonoBehaviour
{
    /// <summary>
    /// The Range attribute only limits the Inspector slider to 0–1; code can still assign values
    /// outside it.
    /// </summary>
    [Range(0f, 1f)]
    public float _reflectionHeight = 0.5f;
    public float _reflectionDistortion = 0.5f;
    public float _reflectionBack;
    public float _reflectionFront;
    public float _noiseFactor = 1f;
    public float _noiseSpeedX;
    public float _noiseSpeedY;
    public Color _opacity = Color.white;
    public Color _backWaterColor = Color.white;
    public Color _frontWaterColor = Color.white;
    public Texture2D _waterTexture;
    /// <summary>
    /// In Unity's _ST convention x and y are the tiling and z and w the offset, so (1, 1, 0, 0)
    /// leaves the texture unscaled and unshifted.
    /// </summary>
    public Vector4 _waterTexture_ST = new Vector4(1f, 1f, 0f, 0f);
    public Texture2D _waterlineTexture;
    public Vector4 _waterlineTexture_ST = new Vector4(1f, 1f, 0f, 0f);
    public float _waterlineNoiseSpeed;
    public float _waterlineNoiseAmount;

    void OnEnable()
    {
        UpdateShaderData();
    }

    public void UpdateShaderData()
    {
        // Globals reach every shader that declares these property names, unless a material sets
        // its own value for that property.
        Shader.SetGlobalFloat("_ReflectionHeight", _reflectionHeight);
        Shader.SetGlobalFloat("_ReflectionDistortion", _reflectionDistortion);
        Shader.SetGlobalFloat("_ReflectionBack", _reflectionBack);
        Shader.SetGlobalFloat("_ReflectionFront", _reflectionFront);
        Shader.SetGlobalFloat("_NoiseFactor", _noiseFactor);
        Shader.SetGlobalFloat("_NoiseSpeedX", _noiseSpeedX);
        Shader.SetGlobalFloat("_NoiseSpeedY", _noiseSpeedY);
        // Colours are sent as plain vectors through ToVector, which copies r, g, b and a into x,
        // y, z and w unchanged.
        Shader.SetGlobalVector("_WaterOpacity", ToVector(_opacity));
        Shader.SetGlobalVector("_BackWaterColor", ToVector(_backWaterColor));
        Shader.SetGlobalVector("_FrontWaterColor", ToVector(_frontWaterColor));
        Shader.SetGlobalTexture("_WaterTex", _waterTexture);
        Shader.SetGlobalVector("_WaterTex_ST", _waterTexture_ST);
        Shader.SetGlobalTexture("_WaterlineTex", _waterlineTexture);
        Shader.SetGlobalVector("_WaterlineTex_ST", _waterlineTexture_ST);
        Shader.SetGlobalFloat("_WaterlineNoiseSpeed", _waterlineNoiseSpeed);
        Shader.SetGlobalFloat("_WaterlineNoiseAmount", _waterlineNoiseAmount);
    }

    static Vector4 ToVector(Color color)
    {
        return new Vector4(color.r, color.g, color.b, color.a);
    }
}
