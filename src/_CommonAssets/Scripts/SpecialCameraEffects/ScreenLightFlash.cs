/*
 * Full-screen flash whose strength is passed to the effect material as _Amount. Setting
 * flashAmount enables the component. Update then lowers the amount by 2 per second, clamped to
 * 0..1, and disables the component at zero, so a flash of 1 fades over half a second. The effect
 * can run from the camera callback or be recorded into a command buffer.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
public class ScreenLightFlash : ImageEffectBase
{
    private static int m_ColorRTid = Shader.PropertyToID("_ColorRT");

    private static RenderTargetIdentifier m_ColorRT = new RenderTargetIdentifier(m_ColorRTid);

	private float _flashAmount;

	public float flashAmount
	{
		get
		{
			return _flashAmount;
		}
		set
		{
			_flashAmount = value;
			enabled = true;
		}
	}

	// Called by camera to apply image effect
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
        material.SetFloat("_Amount", _flashAmount);
        Graphics.Blit(source, destination, material);
	}

    public void Apply(CommandBuffer buffer, Camera camera)
    {
		int width = camera.scaledPixelWidth;
		int height = camera.scaledPixelHeight;

        var desc = new RenderTextureDescriptor(width, height);
        desc.colorFormat = UnityEngine.RenderTextureFormat.ARGBHalf;
        desc.depthBufferBits = 24;

        desc.sRGB = QualitySettings.activeColorSpace == ColorSpace.Linear;

        desc.msaaSamples = 1;
        desc.enableRandomWrite = false;

        // The current target is copied into a temporary half-float texture sized to the camera and
        // then blitted back through the material, so the material reads from a separate copy
        // rather than from the target it writes to.
        buffer.GetTemporaryRT(m_ColorRTid, desc);

        material.SetFloat("_Amount", _flashAmount);
        buffer.Blit(BuiltinRenderTextureType.CurrentActive, m_ColorRT);
        buffer.Blit(m_ColorRT, BuiltinRenderTextureType.CurrentActive, material);

        buffer.ReleaseTemporaryRT(m_ColorRTid);
    }

    public void Apply(CommandBuffer buffer, RenderTargetIdentifier source, RenderTargetIdentifier destination)
    {
        material.SetFloat("_Amount", _flashAmount);
        buffer.Blit(source, destination, material);
    }


	void Update()
	{
		_flashAmount = Mathf.Clamp01(_flashAmount - (Time.deltaTime * 2f));
		if (_flashAmount <= 0f)
		{
			enabled = false;
		}
	}
}
