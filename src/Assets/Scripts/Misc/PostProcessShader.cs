/*
 * For each rendered image, writes _intensity to the material under the configured property name,
 * then blits source to destination through that material.
 */
using UnityEngine;

public class PostProcessShader : MonoBehaviour
{
	public Material _material;
	public float _intensity = 1.0f;
	public string _intensityShaderString = "_GlobalIntensity";

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		_material.SetFloat(_intensityShaderString, _intensity);

		Graphics.Blit(source, destination, _material);
	}
}
