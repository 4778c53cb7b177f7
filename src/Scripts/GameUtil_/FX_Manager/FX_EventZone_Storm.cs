/*
 * Drives a storm tint and lightning flash on a renderer through a MaterialPropertyBlock. It
 * registers with GameUtil.UpdateManager on enable and unregisters on disable, and that manager
 * calls ManagedUpdate. Each call wraps a timer over _periodLength and samples two curves at it.
 */
using UnityEngine;

public class FX_EventZone_Storm : MonoBehaviour
{
    private MaterialPropertyBlock _matPropBlock;
    private Renderer _ren;

    private int _colorPropID;
    private int _flashPropID;

    public Color _colorNormal;
    public Color _colorFlash;

    public AnimationCurve _colorCurve;
    public AnimationCurve _lightningCurve;

    public float _time;
    public float _periodLength;

    void Start()
    {
        _matPropBlock = new MaterialPropertyBlock();
        _ren = GetComponent<Renderer>();
        _colorPropID = Shader.PropertyToID("_ColorMult");
        _flashPropID = Shader.PropertyToID("_FlashValue");
    }

    void OnEnable()
    {
        GameUtil.UpdateManager.RegisterFX_EventZone_Storm(this);
    }

    void OnDisable()
    {
        GameUtil.UpdateManager.UnregisterFX_EventZone_Storm(this);
    }

    public void ManagedUpdate()
    {
        // Curves are sampled in seconds within the period; e.g. with a 5-second period, a flash
        // keyed at 3.2 on _lightningCurve repeats every 5 seconds.
        _time = Mathf.Repeat(_time + Time.deltaTime, _periodLength);

        // _colorCurve gives the blend from _colorNormal (0) to _colorFlash (1); Color.Lerp clamps
        // it to that range.
        Color rColor = Color.Lerp(_colorNormal, _colorFlash, _colorCurve.Evaluate(_time));
        float flashValue = _lightningCurve.Evaluate(_time);

        _ren.GetPropertyBlock(_matPropBlock);
        _matPropBlock.SetColor(_colorPropID, rColor);
        _matPropBlock.SetFloat(_flashPropID, flashValue);
        _ren.SetPropertyBlock(_matPropBlock);
    }
}
