/*
 * Keeps the renderer's _InnerRadius shader value tied to the object's larger local scale axis,
 * setting it on Awake and again every frame.
 */
using UnityEngine;

public class FX_GradientRevealUniformizer : MonoBehaviour
{
    private MaterialPropertyBlock _propBlock;
    private Renderer _ren;

    private int _innerRadiusID;

    void Awake()
    {
        _propBlock = new MaterialPropertyBlock();
        _innerRadiusID = Shader.PropertyToID("_InnerRadius");

        _ren = GetComponent<Renderer>();
        UniformizeGradient();
    }

    void UniformizeGradient()
    {
        float texWidth = 1.0f; //texture width
        float widestScale = Mathf.Max(transform.localScale.x, transform.localScale.y);

        // Example: a widest scale of 4 gives 1 - (1/4)*2 = 0.5, and a scale of 2 gives 0. Below 2
        // the value goes negative, and a scale of 0 gives negative infinity.
        float newInnerRadius = 1.0f - (texWidth / widestScale) * 2.0f;
        _ren.GetPropertyBlock(_propBlock);
        _propBlock.SetFloat(_innerRadiusID, newInnerRadius);
        _ren.SetPropertyBlock(_propBlock);
    }

    void Update()
    {
        UniformizeGradient();
    }
}
