/*
 * Keeps a reflection shader on one SpriteRenderer told where the reflection line sits on screen,
 * in edit mode as well as in play. Each LateUpdate refreshes references, then writes the viewport
 * height of _reflectionPoint, or of the sprite's top edge when none is set, plus a fixed noise
 * multiplier, through a MaterialPropertyBlock.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ReflectedSprite : MonoBehaviour
{
    public SpriteRenderer _renderer;

    [Tooltip("Top of sprite renderer if left empty")]
    public Transform _reflectionPoint;

    private int _reflectionId;
    private int _noiseMultplierId;

    private tk2dCamera _camera;

    private MaterialPropertyBlock _propertyBlock;

    private void Reset()
    {
        _renderer = GetComponent<SpriteRenderer>();
    }

    void Awake()
    {
        _reflectionId = Shader.PropertyToID("_ReflectionCenter");
        _noiseMultplierId = Shader.PropertyToID("_NoiseMultiplier");
    }

    private void UpdateReferences()
    {
        _camera = GameUtil.ExplorationCamera;

        if (_propertyBlock == null)
        {
            _propertyBlock = new MaterialPropertyBlock();
        }

        if (_renderer == null)
        {
            _renderer = GetComponent<SpriteRenderer>();
        }
    }

    private void LateUpdate()
    {
        UpdateReferences();

        // Reading the existing block first keeps any other per-renderer properties it already
        // carries.
        _renderer.GetPropertyBlock(_propertyBlock);

        if (_reflectionPoint == null)
        {
            // Viewport y runs from 0 at the bottom of the screen to 1 at the top; bounds.max.y is
            // the sprite's top edge.
            _propertyBlock.SetFloat(_reflectionId, _camera.ScreenCamera.WorldToViewportPoint(_renderer.bounds.max).y);
        }
        else
        {
            _propertyBlock.SetFloat(_reflectionId, _camera.ScreenCamera.WorldToViewportPoint(_reflectionPoint.transform.position).y);
        }

        _propertyBlock.SetFloat(_noiseMultplierId, 5);
        _renderer.SetPropertyBlock(_propertyBlock);
    }
}
