using System.Collections.Generic;
using UnityEngine;

public class FX_MapVisuals : MonoBehaviour
{
    public List<Material> _eventZoneMaterials;
    private List<float> _eventZoneMaterialsInitValues;
    public List<SpriteRenderer> _spritesToFade;
    public List<FX_AlphaCurveOverTime> _stormSpritesToFade;

    public string _shaderParam;
    public float _goalValue;
    public float _seekRate;
    public AnimationCurve _changeCurve;
    public AnimationCurve _spriteChangeCurve;
    public float _value;
    private float _oldValue;

    void Awake()
    {
        //Save off initial material values
        //These oren't property blocks, solely using this script solely to make changes by manipulating the curves
        _eventZoneMaterialsInitValues = new List<float>();
        for (int i = 0; i < _eventZoneMaterials.Count; i++)
        {
            Material mat = _eventZoneMaterials[i];
            // Saved in the same order as _eventZoneMaterials; later lookups rely on matching
            // indices.
            _eventZoneMaterialsInitValues.Add(mat.GetFloat(_shaderParam));
        }

        //This script is the only thing that controls the act opacity of storm sprites.
        foreach(FX_AlphaCurveOverTime s in _stormSpritesToFade)
        {
            // Starts the storm sprites at full opacity until the first fade step.
            s._useOverrideMultiplier = true;
            s._overrideMultiplier = 1.0f;
        }
    }

    void Update()
    {
        _oldValue = _value;
        // _seekRate is a step per frame and is not scaled by deltaTime, so the fade speed depends
        // on frame rate.
        _value = Mathf.MoveTowards(_value, _goalValue, _seekRate);

        // Skips all work once the value has settled on the goal.
        if (!Mathf.Approximately(_value, _oldValue))
        {
            UpdateOpacityOnAllElements();
        }
    }

    void UpdateOpacityOnAllElements()
    {
        for (int i = 0; i < _eventZoneMaterials.Count; i++)
        {
            Material mat = _eventZoneMaterials[i];
            // Scales from 0 up to the material's saved starting value.
            mat.SetFloat(_shaderParam, Mathf.Lerp(0.0f, _eventZoneMaterialsInitValues[i], _changeCurve.Evaluate(_value)));
        }

        //Changing 2d sprites manually to avoid sending property blocks to every single spriterenderer
        foreach (SpriteRenderer sprite in _spritesToFade)
        {
            Color c = sprite.color;
            c.a = _spriteChangeCurve.Evaluate(_value);
            sprite.color = c;
        }

        foreach (FX_AlphaCurveOverTime stormSprite in _stormSpritesToFade)
        {
            stormSprite._overrideMultiplier = _spriteChangeCurve.Evaluate(_value);
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < _eventZoneMaterials.Count; i++)
        {
            Material mat = _eventZoneMaterials[i];
            // Edits go to the materials themselves, so the saved values are written back when this
            // component is disabled.
            mat.SetFloat(_shaderParam, _eventZoneMaterialsInitValues[i]);
        }
    }

    public void SetEventFadeGoalValue(float goal)
    {
        _goalValue = goal;
    }
}
