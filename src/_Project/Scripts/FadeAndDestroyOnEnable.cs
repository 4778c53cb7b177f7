/*
 * Fades every tk2d sprite, SpriteRenderer and plain mesh under _target from its color at enable
 * time to the same color with zero alpha, then destroys _target. Awake gathers the components
 * once. OnEnable starts the sequence and records start and end colors into two parallel lists, in
 * the order tk2d sprites, SpriteRenderers, meshes. LateUpdate waits _timeBeforeFade seconds and
 * then lerps over _fadeTime seconds, reading those lists with one running index, so both methods
 * must walk the arrays in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class FadeAndDestroyOnEnable : SequentiableBehaviour
{
    private List<Color> _initialColors = new List<Color>();
    private List<Color> _finalColors = new List<Color>();
    public float _fadeTime;
    public float _timeBeforeFade;
    public GameObject _target;
    tk2dBaseSprite[] _tk2dSprites;
    SpriteRenderer[] _spriteRenderers;
    MeshFilter[] _meshFilters;
    float _fadeTimer;
    bool _canFade;
    void Awake()
    {
        _tk2dSprites = _target.GetComponentsInChildren<tk2dBaseSprite>();
        _spriteRenderers = _target.GetComponentsInChildren<SpriteRenderer>();
        _meshFilters = _target.GetComponentsInChildren<MeshFilter>();
    }

    void OnEnable()
    {
        StartSequence();
        _fadeTimer = 0;
        _canFade = true;

        // Meshes that carry a tk2d sprite are dropped, since the sprite's own color already fades
        // them.
        _meshFilters = (from p in _meshFilters where p.GetComponent<tk2dBaseSprite>() == null select p).ToArray();

        foreach (tk2dBaseSprite s in _tk2dSprites)
        {
            _initialColors.Add(s.color);
            Color finalColor = s.color;
            finalColor.a = 0;
            _finalColors.Add(finalColor);
        }

        foreach (SpriteRenderer s in _spriteRenderers)
        {
            _initialColors.Add(s.color);
            Color finalColor = s.color;
            finalColor.a = 0;
            _finalColors.Add(finalColor);
        }

        for (int f = 0; f < _meshFilters.Length; f++)
        {
            // A mesh's start color is its first vertex color, or white when the mesh has no vertex
            // colors.
            Color c = _meshFilters[f].mesh.colors.Length > 0 ? _meshFilters[f].mesh.colors[0] : Color.white;
            _initialColors.Add(c);
            Color finalColor = c;
            finalColor.a = 0;
            _finalColors.Add(finalColor);
        }
    }
    protected virtual void LateUpdate()
    {
        if (_canFade)
        {
            if (_fadeTimer < _timeBeforeFade + _fadeTime)
            {
                _fadeTimer += Time.deltaTime;
                // Example: _timeBeforeFade 1 and _fadeTime 2 give a factor of (2.0 - 1) / 2 = 0.5
                // at timer 2.0. The timer is advanced before this check, so the last frame can
                // push the factor past 1; Color.Lerp clamps it and alpha ends at 0.
                if (_fadeTimer > _timeBeforeFade)
                {
                    int i = 0;

                    foreach (tk2dBaseSprite spr in _tk2dSprites)
                    {
                        spr.color = Color.Lerp(_initialColors[i], _finalColors[i], (_fadeTimer - _timeBeforeFade) / _fadeTime);
                        ++i;
                    }

                    foreach (SpriteRenderer spr in _spriteRenderers)
                    {
                        spr.color = Color.Lerp(_initialColors[i], _finalColors[i], (_fadeTimer - _timeBeforeFade) / _fadeTime);
                        ++i;
                    }

                    foreach (MeshFilter spr in _meshFilters)
                    {
                        Color32 c = Color.Lerp(_initialColors[i], _finalColors[i], (_fadeTimer - _timeBeforeFade) / _fadeTime);
                        Mesh mesh = spr.mesh;
                        if (mesh != null)
                        {
                            Vector3[] vertices = mesh.vertices;
                            Color32[] newColors = new Color32[vertices.Length];

                            for (int v = 0; v < vertices.Length; v++)
                            {
                                // Every vertex gets the same color, replacing any per-vertex
                                // colors.
                                newColors[v] = c;
                            }
                            mesh.colors32 = newColors;
                        }
                        ++i;
                    }
                }
            }
            else
            {
                // Runs once the timer has reached _timeBeforeFade + _fadeTime; clearing _canFade
                // stops any further work before _target is destroyed.
                _canFade = false;
                EndSequence();
                Destroy(_target);
            }
        }
    }
}
