/*
 * Blends the shared water shader values held on GameUtil.WaterShaderDataManager from what they
 * were at enable time toward the values set here. The start time is read in the chosen _timeMode
 * and pushed back by _timeBeforeLerp. Each Update then maps elapsed time through _animationCurve
 * and passes the result to UpdateValues, which writes each selected field. Floats and texture
 * scale-offset vectors take part when they are set to something other than -1, and colors and
 * textures take part when their bool flags are set. The sequence ends once _lerpTime has passed,
 * and also on disable.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WaterShaderLerpSequence : SequentiableBehaviour
{
    public float _lerpTime;
    [Space(10f)]
    [Tooltip("Leave at -1 to ignore this parameter. Value should be constrained between 0 - 1")]
    public float _reflectionHeight = -1f;
    [Tooltip("Leave at -1 to ignore this parameter")]
    public float _reflectionDistortion = -1f;
    [Tooltip("Leave at -1 to ignore this parameter")]
    public float _noiseFactor = -1f;
    [Tooltip("Leave at -1 to ignore this parameter")]
    public float _noiseSpeedX = -1f;
    [Tooltip("Leave at -1 to ignore this parameter")]
    public float _noiseSpeedY = -1f;
    public float _timeBeforeLerp;
    public AnimationCurve _animationCurve;
    public TimeMode _timeMode;
    [Space(10f)]
    public bool _changeBackWaterColor;
    public Color _backWaterColor = Color.white;
    [Space(10f)]
    public bool _changeFrontWaterColor;
    public Color _frontWaterColor = Color.white;
    [Space(10f)]
    public bool _changeOpacity;
    public Color _opacity = Color.white;
    [Space(10f)]
    public bool _changeTexture;
    public Texture2D _waterTexture;
	[Tooltip("Leave at -1,-1,-1,-1 to ignore this parameter")]
    public Vector4 _waterTex_ST = new Vector4(-1f, -1f, -1f, -1f);
	[Tooltip("Moment during transition where this texture should replace the previous one.")]
    [Range(0f, 1f)]
    public float _waterTextureTransition = 1f;
    [Space(10f)]
    public bool _changeWaterlineTexture;
    public Texture2D _waterlineTexture;
	[Tooltip("Leave at -1,-1,-1,-1 to ignore this parameter")]
    public Vector4 _waterlineTex_ST = new Vector4(-1f, -1f, -1f, -1f);
    [Tooltip("Leave at -1 to ignore this parameter")]
    public float _waterlineNoiseSpeed = -1f;
    [Tooltip("Leave at -1 to ignore this parameter")]
    public float _waterlineNoiseAmount = -1f;
	[Tooltip("Moment during transition where this texture should replace the previous one.")]
    [Range(0f, 1f)]
    public float _waterlineTextureTransition = 1f;

    /// <summary>
    /// _startTime marks when blending begins, after the delay, not when the component was enabled.
    /// </summary>
    private float _startTime;
    /// <summary>
    /// These are filled in OnEnable and act as the origin of every Lerp in UpdateValues.
    /// </summary>
    private float _startReflectionDistortion = -1f;
    private float _startReflectionHeight = -1f;
    private float _startNoiseFactor = -1f;
    private float _startNoiseSpeedX = -1f;
    private float _startNoiseSpeedY = -1f;
    private Color _startOpacity = Color.white;
    private Color _startBackWaterColor = Color.white;
    private Color _startFrontWaterColor = Color.white;
    private Vector4 _startWaterTex_ST = new Vector4(-1f, -1f, -1f, -1f);
    private Vector4 _startWaterlineTex_ST = new Vector4(-1f, -1f, -1f, -1f);
    private float _startWaterlineNoiseSpeed = -1f;
    private float _startWaterlineNoiseAmount = -1f;

    private void OnEnable()
    {
        base.StartSequence();
        // Example: current time 10, _timeBeforeLerp 2 and _lerpTime 3 leave the values untouched
        // until 12, blend them from 12 to 15, and finish at 15.
        this._startTime = GameUtil.GetCurrentTime(this._timeMode) + this._timeBeforeLerp;

        // MEMO : get starting values
        this._startReflectionDistortion = GameUtil.WaterShaderDataManager._reflectionDistortion;
        this._startReflectionHeight = GameUtil.WaterShaderDataManager._reflectionHeight;
        this._startNoiseFactor = GameUtil.WaterShaderDataManager._noiseFactor;
        this._startNoiseSpeedX = GameUtil.WaterShaderDataManager._noiseSpeedX;
        this._startNoiseSpeedY = GameUtil.WaterShaderDataManager._noiseSpeedY;
        this._startOpacity = GameUtil.WaterShaderDataManager._opacity;
        this._startBackWaterColor = GameUtil.WaterShaderDataManager._backWaterColor;
        this._startFrontWaterColor = GameUtil.WaterShaderDataManager._frontWaterColor;
        this._startWaterTex_ST = GameUtil.WaterShaderDataManager._waterTexture_ST;
        this._startWaterlineTex_ST = GameUtil.WaterShaderDataManager._waterlineTexture_ST;
        this._startWaterlineNoiseSpeed = GameUtil.WaterShaderDataManager._waterlineNoiseSpeed;
        this._startWaterlineNoiseAmount = GameUtil.WaterShaderDataManager._waterlineNoiseAmount;
    }

    /// <summary>
    /// Ending on disable means a sequence cut short still reports as finished, with the values left
    /// wherever the blend had reached.
    /// </summary>
    private void OnDisable()
    {
        base.EndSequence();
    }

    private void Update()
    {
        // This check comes first, so a _lerpTime of 0 snaps to the end values as soon as the delay
        // is over, and the division below never sees a zero divisor.
        if (GameUtil.GetCurrentTime(this._timeMode) >= this._startTime + this._lerpTime)
        {
            // Past the end the full target is applied with 1 rather than the curve's last key,
            // then the sequence is ended.
            this.UpdateValues(1f);
            base.EndSequence();
            return;
        }
        // Before _startTime nothing is written, so during the delay the shader keeps its current
        // values.
        if (GameUtil.GetCurrentTime(this._timeMode) > this._startTime)
        {
            // Example: 1.5 seconds into a 3 second blend gives 0.5, which the curve then reshapes.
            float evaluationTime = Mathf.Clamp01((GameUtil.GetCurrentTime(this._timeMode) - this._startTime) / this._lerpTime);
            // Curve values outside 0 to 1 have no extra effect on the blended fields, because
            // Mathf.Lerp, Vector4.Lerp and Color.Lerp clamp their factor.
            float lerpValue = this._animationCurve.Evaluate(evaluationTime);
            this.UpdateValues(lerpValue);
        }
    }

    /// <summary>
    /// Writes the end values at once, without ending the sequence or touching the timer.
    /// </summary>
    public void ForceEnd() {
        this.UpdateValues(1f);
    }
	
    /// <summary>
    /// Each field is written only if its target is set and differs from the captured start value,
    /// so a field that this component leaves alone is never overwritten.
    /// </summary>
    private void UpdateValues(float lerpValue)
    {
        // -1 is the opt-out marker, so -1 itself can never be chosen as a target value.
        if (this._reflectionHeight != -1f && this._reflectionHeight != this._startReflectionHeight)
        {
            GameUtil.WaterShaderDataManager._reflectionHeight = Mathf.Lerp(this._startReflectionHeight, this._reflectionHeight, lerpValue);
        }
        if (this._reflectionDistortion != -1f && this._reflectionDistortion != this._startReflectionDistortion)
        {
            GameUtil.WaterShaderDataManager._reflectionDistortion = Mathf.Lerp(this._startReflectionDistortion, this._reflectionDistortion, lerpValue);
        }
        if (this._noiseFactor != -1f && this._noiseFactor != this._startNoiseFactor)
        {
            GameUtil.WaterShaderDataManager._noiseFactor = Mathf.Lerp(this._startNoiseFactor, this._noiseFactor, lerpValue);
        }
        if (this._noiseSpeedX != -1f && this._noiseSpeedX != this._startNoiseSpeedX)
        {
            GameUtil.WaterShaderDataManager._noiseSpeedX = Mathf.Lerp(this._startNoiseSpeedX, this._noiseSpeedX, lerpValue);
        }
        if (this._noiseSpeedY != -1f && this._noiseSpeedY != this._startNoiseSpeedY)
        {
            GameUtil.WaterShaderDataManager._noiseSpeedY = Mathf.Lerp(this._startNoiseSpeedY, this._noiseSpeedY, lerpValue);
        }
        if (this._waterlineNoiseAmount != -1f && this._waterlineNoiseAmount != this._startWaterlineNoiseAmount)
        {
            GameUtil.WaterShaderDataManager._waterlineNoiseAmount = Mathf.Lerp(this._startWaterlineNoiseAmount, this._waterlineNoiseAmount, lerpValue);
        }
        if (this._waterlineNoiseSpeed != -1f && this._waterlineNoiseSpeed != this._startWaterlineNoiseSpeed)
        {
            GameUtil.WaterShaderDataManager._waterlineNoiseSpeed = Mathf.Lerp(this._startWaterlineNoiseSpeed, this._waterlineNoiseSpeed, lerpValue);
        }
        // Equals tests the sentinel exactly, while != on Unity vectors uses a small tolerance, so
        // a target within rounding of the start counts as unchanged.
        if (!this._waterTex_ST.Equals(new Vector4(-1f, -1f, -1f, -1f)) && this._waterTex_ST != this._startWaterTex_ST)
        {
            GameUtil.WaterShaderDataManager._waterTexture_ST = Vector4.Lerp(this._startWaterTex_ST, this._waterTex_ST, lerpValue);
        }
        if (!this._waterlineTex_ST.Equals(new Vector4(-1f, -1f, -1f, -1f)) && this._waterlineTex_ST != this._startWaterlineTex_ST)
        {
            GameUtil.WaterShaderDataManager._waterlineTexture_ST = Vector4.Lerp(this._startWaterlineTex_ST, this._waterlineTex_ST, lerpValue);
        }
        // Colors are gated by their bool flags, so any color, white included, is a valid target.
        if (this._changeOpacity && this._opacity != this._startOpacity)
        {
            GameUtil.WaterShaderDataManager._opacity = Color.Lerp(this._startOpacity, this._opacity, lerpValue);
        }
        if (this._changeBackWaterColor && this._backWaterColor != this._startBackWaterColor)
        {
            GameUtil.WaterShaderDataManager._backWaterColor = Color.Lerp(this._startBackWaterColor, this._backWaterColor, lerpValue);
        }
        if (this._changeFrontWaterColor && this._frontWaterColor != this._startFrontWaterColor)
        {
            GameUtil.WaterShaderDataManager._frontWaterColor = Color.Lerp(this._startFrontWaterColor, this._frontWaterColor, lerpValue);
        }
        // Textures cannot blend, so each is swapped in a single step once the curve value strictly
        // exceeds its transition moment; with 0.5 that happens once the curve passes halfway. The
        // check against the manager's current texture avoids reassigning it every frame.
        if (this._changeTexture && this._waterTextureTransition < lerpValue && this._waterTexture != GameUtil.WaterShaderDataManager._waterTexture)
        {
            GameUtil.WaterShaderDataManager._waterTexture = this._waterTexture;
        }
        if (this._changeWaterlineTexture && this._waterlineTextureTransition < lerpValue && this._waterlineTexture != GameUtil.WaterShaderDataManager._waterlineTexture)
        {
            GameUtil.WaterShaderDataManager._waterlineTexture = this._waterlineTexture;
        }
    }
}
