/*
 * Fades a sprite panel and its background lights from one opacity value, optionally moving that
 * value toward a target each frame and mapping it through a separate curve for each.
 */
using UnityEngine;

public class FX_ButterflyMemoryPanel : MonoBehaviour
{
    public SpriteRenderer _panelRenderer;
    public FX_LightFlare _backgroundLights;
    MaterialPropertyBlock _matPropBlock;

    public float _opacity = 0f;

    public AnimationCurve _panelFadeCurve;
    public AnimationCurve _backgroundLightsFadeCurve;

    public bool _seekTargetOpacity;
    public float _targetOpacity;
    public float _seekSpeed;
    
    void Start()
    {
        _matPropBlock = new MaterialPropertyBlock();
        // Missing curves fall back to a straight 0-to-1 mapping.
        if (_panelFadeCurve == null) _panelFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        if (_backgroundLightsFadeCurve == null) _backgroundLightsFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    void Update()
    {
        if (_seekTargetOpacity)
        {
            // Moves at most _seekSpeed per second: speed 2 with 0.1-second frames steps 0.2 per
            // frame.
            _opacity = Mathf.MoveTowards(_opacity, _targetOpacity, _seekSpeed * Time.deltaTime);
        }
        _backgroundLights.opacity = _backgroundLightsFadeCurve.Evaluate(_opacity);
        // The block is read first so any other per-renderer values already set survive when
        // _GradientAlpha is written.
        _panelRenderer.GetPropertyBlock(_matPropBlock);
        _matPropBlock.SetFloat("_GradientAlpha", _panelFadeCurve.Evaluate(_opacity));
        _panelRenderer.SetPropertyBlock(_matPropBlock);
        //disable panel renderer when invisible to avoid extra overdraw.
        //the background lights don't extend far enough to bother making this optimization for them.
        if (_opacity <= 0.001f && _panelRenderer.enabled)
        {
            _panelRenderer.enabled = false;
        }
        else if (_opacity > 0.001f && _panelRenderer.enabled == false)
        {
            _panelRenderer.enabled = true;
        }
    }

    public void SetTargetOpacity(float f)
    {
        _targetOpacity = f;
    }
}
