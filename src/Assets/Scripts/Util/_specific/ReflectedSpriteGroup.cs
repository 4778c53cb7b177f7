/*
 * Builds and drives a mirrored copy of a whole hierarchy. GenerateReflection clones every Renderer
 * under this object into a ReflectionHolder child placed at _reflectionPoint, gives the copies
 * _reflectionMaterial, flips the holder vertically and records the copies in _renderers.
 * LateUpdate then writes the reflection point's viewport height and a fixed noise multiplier to
 * each recorded copy through one shared MaterialPropertyBlock.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReflectedSpriteGroup : MonoBehaviour
{
    public Transform _reflectionPoint;

    public Material _reflectionMaterial;

    private int _reflectionId;
    private int _noiseMultplierId;

    private tk2dCamera _camera;

    private MaterialPropertyBlock _propertyBlock;

    [SerializeField] [HideInInspector]
    private Transform _reflectionHolder;

    /// <summary>
    /// Serialized though hidden, so the generated copies stay linked after the scene is saved and
    /// reloaded.
    /// </summary>
    [SerializeField] [HideInInspector]
    private List<Renderer> _renderers = new List<Renderer>();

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
    }

    private void LateUpdate()
    {
        UpdateReferences();

        // Computed before the empty-list check, so _reflectionPoint must be assigned even when no
        // copies exist.
        float reflectionY = _camera.ScreenCamera.WorldToViewportPoint(_reflectionPoint.transform.position).y;

        float noiseMultiplier = 5;

        if ((_renderers == null) || (_renderers.Count == 0))
        {
            return;
        }

        for (int i = 0; i < _renderers.Count; i++)
        {
            // A null entry ends the loop, so copies listed after it are not updated this frame.
            if (_renderers[i] == null) { break; }

            _renderers[i].GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetFloat(_reflectionId, reflectionY);
            _propertyBlock.SetFloat(_noiseMultplierId, noiseMultiplier);
            _renderers[i].SetPropertyBlock(_propertyBlock);
        }
    }

    public void GenerateReflection()
    {
        // The old holder is destroyed before children are collected, so previous copies are not
        // cloned again.
        if (_reflectionHolder)
        {
            DestroyImmediate(_reflectionHolder.gameObject);
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        _renderers.Clear();
        _reflectionHolder = GameUtil.CreateGameObject(transform, "ReflectionHolder").transform;
        _reflectionHolder.transform.position = _reflectionPoint.position;

        foreach (Renderer renderer in renderers)
        {
            Renderer reflection = Instantiate(renderer, _reflectionHolder);
            reflection.transform.position = renderer.transform.position;
            reflection.transform.rotation = renderer.transform.rotation;
            // Dividing by the holder's lossy scale gives each copy the source's world x and y size
            // under the holder; z takes the source's lossy z as is.
            reflection.transform.localScale = new Vector3(renderer.transform.lossyScale.x / _reflectionHolder.transform.lossyScale.x,
                                                          renderer.transform.lossyScale.y / _reflectionHolder.transform.lossyScale.y,
                                                          renderer.transform.lossyScale.z);
            reflection.sharedMaterial = _reflectionMaterial;

            UsePaletteSwap ups = reflection.GetComponent<UsePaletteSwap>();
            if (ups)
            {
                ups.OnValidate();
            }

            PaletteSwap ps = reflection.GetComponent<PaletteSwap>();
            if (ps)
            {
                ps.OnValidate();
            }

            _renderers.Add(reflection);
        }

        // Flipping y only after the copies are placed mirrors them about the reflection point,
        // where the holder sits.
        _reflectionHolder.transform.localScale = new Vector3(1, -1, 1);
        // Runs once now so the copies get their shader values without waiting for the next frame.
        LateUpdate();
    }
}
