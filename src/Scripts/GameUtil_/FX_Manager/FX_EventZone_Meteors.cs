/*
 * Each frame advances a timer and tints the renderer's _ColorMult with a gradient color through a
 * MaterialPropertyBlock, leaving the shared material untouched.
 */
using UnityEngine;

//add gradient with animation attached to the material
public class FX_EventZone_Meteors : MonoBehaviour
{
    private MaterialPropertyBlock _matPropBlock;
    private Renderer _ren;

    private int _colorPropID;
    private int _flashPropID;


    public Gradient _colors;
    public float _time;

    public float _periodLength;
    public float _speed;

    void Start()
    {
        _matPropBlock = new MaterialPropertyBlock();
        _ren = GetComponent<Renderer>();
        _colorPropID = Shader.PropertyToID("_ColorMult");
    }

    public void Update()
    {
        // Example: period 2 and speed 1 spend one second sweeping the gradient and one second on
        // its end color, since Gradient.Evaluate takes times in 0..1.
        _time = Mathf.Repeat(_time + Time.deltaTime * _speed, _periodLength);

        Color rColor = _colors.Evaluate(_time);
        // Reading the block first keeps any other properties already set on this renderer.
        _ren.GetPropertyBlock(_matPropBlock);
        _matPropBlock.SetColor(_colorPropID, rColor);
        _ren.SetPropertyBlock(_matPropBlock);
    }
}
