using System.Collections.Generic;
using UnityEngine;

// A glow made of sprites whose alpha follows the flare's opacity; with seeking on, the opacity eases towards
// _targetOpacity at _seekRate. The sprites are switched off while the flare is fully transparent.
public class FX_LightFlare : MonoBehaviour
{
    [System.Serializable]
    public class FlareSprite
    {
        public SpriteRenderer sprite;
        public float maxOpacity = 1f;
        public float flickerIntensity;
    }

    public List<FlareSprite> _sprites = new List<FlareSprite>();
    [Range(0f, 1f)]
    public float opacity = 1f;
    public bool _seekTargetOpacity;
    public float _targetOpacity = 1f;
    public float _seekRate = 5f;

    public void SetSeekRate(float rate)
    {
        _seekRate = rate;
        _seekTargetOpacity = true;
    }

    void Update()
    {
        if (_seekTargetOpacity)
        {
            opacity = Mathf.Lerp(opacity, _targetOpacity, Mathf.Clamp01(Time.deltaTime * _seekRate));
        }
        foreach (FlareSprite flare in _sprites)
        {
            if (flare.sprite == null)
            {
                continue;
            }
            flare.sprite.enabled = opacity > 0.001f;
            Color color = flare.sprite.color;
            color.a = Mathf.Max(0f, opacity * flare.maxOpacity - Random.Range(0f, flare.flickerIntensity));
            flare.sprite.color = color;
        }
    }
}
