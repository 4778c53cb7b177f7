/*
 * Turns the smelter's state into visuals and sound each frame. The minigame's heat sets the
 * particle emission rates and glow opacities, and it starts or stops a looping fire sound when it
 * crosses zero. Transformer flags choose a color mode for the heat gauge, progress bar and status
 * light. A bellows coroutine plays a sound and samples a curve into an extra flame value that adds
 * emission and can lift the crucible glow above the heat.
 */
using System.Collections;
using UnityEngine;

public class FX_SmelterVFXController : MonoBehaviour
{
    public ParticleSystem _crucibleFlameParticles, _crucibleSparkParticles;
    public string _crucibleFlameAudioLoop;
    public ParticleSystem _coalFlameParticles, _chimneySmokeParticles;
    public float _chimneyBaseEmitRate;

    public SmelterMinigame _smelter;
    public SmelterTransformer _smelterTransformer;
    public FX_LightFlare _crucibleGlows;
    public SpriteRenderer _heatGaugeSprite;
    public SpriteRenderer _gameplayStatus;
    public SpriteRenderer _progressBar;
    public FX_LightFlare _coalGlows;

    public AnimationCurve _bellowBlowCurve;
    public float _bellowBlowCurveSeconds;
    public string _bellowFireBurstSound;

    public float _crucibleBaseEmitRate, _crucibleBellowAdditionalRate;

    public AnimationCurve _crucibleSparkCurve;
    public float _crucibleSparkRate;


    public Gradient _warningGradient;
    public Gradient _goodZoneGradient;
    public Gradient _progressGradient;

    public AudioManager SFX;

    private float _crucibleFlameVal;
    private float _crucbileFlameGoal;
    private float _crucibleFlameValSeekRate;

    /// <summary>
    /// EmissionModule is a struct that writes through to its particle system, so caching it in
    /// Awake lets Update set rates directly.
    /// </summary>
    private ParticleSystem.EmissionModule _crucibleEmission;
    private ParticleSystem.EmissionModule _crucibleSparkEmission;
    private ParticleSystem.EmissionModule _chimneyEmission;
    private ParticleSystem.EmissionModule _coalEmission;
    private float _colorCycleVal;
    private bool _fireSFXPlaying;

    void Awake()
    {
        _crucibleEmission = _crucibleFlameParticles.emission;
        _coalEmission = _coalFlameParticles.emission;
        _crucibleSparkEmission = _crucibleSparkParticles.emission;
        _chimneyEmission = _chimneySmokeParticles.emission;
    }

    // Update is called once per frame
    void Update()
    {
        Color crucibleLightColor = Color.white;

        _progressBar.color = _progressGradient.Evaluate(_smelterTransformer._components.progressIndicator.GetProgress());

        // The flag makes the loop start or stop once at each change across zero.
        if (_smelter.currentHeat > 0f && !_fireSFXPlaying)
        {
            SFX.PlaySound(_crucibleFlameAudioLoop);
            _fireSFXPlaying = true;
        }
        else if (_smelter.currentHeat <= 0f && _fireSFXPlaying)
        {
            SFX.StopLoop(_crucibleFlameAudioLoop);
            _fireSFXPlaying = false;
        }

        // The modes are checked in order: overheating, melting down, forging, then idle. The
        // warning modes advance the cycle at 3 per second, so the gradient repeats every third of
        // a second.
        if (_smelterTransformer.overheating)
        {
            crucibleLightColor = _warningGradient.Evaluate(_colorCycleVal);
            _heatGaugeSprite.color = _warningGradient.Evaluate(_colorCycleVal);
            _colorCycleVal = Mathf.Repeat(_colorCycleVal + Time.deltaTime * 3, 1f);
        }
        else if (_smelterTransformer.meltingDown)
        {
            crucibleLightColor = _warningGradient.Evaluate(_colorCycleVal);
            _heatGaugeSprite.color = _warningGradient.Evaluate(_colorCycleVal);
            // Melting down also replaces the progress bar color that was set from progress above.
            _progressBar.color = _warningGradient.Evaluate(_colorCycleVal);
            _colorCycleVal = Mathf.Repeat(_colorCycleVal + Time.deltaTime * 3, 1f);
        }
        else if (_smelterTransformer.oreForging)
        {
            _colorCycleVal = Mathf.Repeat(_colorCycleVal + Time.deltaTime * 1f, 1f);

            _heatGaugeSprite.color = Color.Lerp(_heatGaugeSprite.color, Color.white, Time.deltaTime);

            crucibleLightColor = _goodZoneGradient.Evaluate(_colorCycleVal);
        }
        else
        {
            crucibleLightColor = Color.black;

            _heatGaugeSprite.color = Color.Lerp(_heatGaugeSprite.color, Color.white, Time.deltaTime);
        }

        // Example: heat 0.5, base rate 10, flame value 1 and bellow rate 20 give 5 + 20 = 25
        // particles per second. The coal flames use the same formula.
        _crucibleEmission.rateOverTime = _smelter.currentHeat * _crucibleBaseEmitRate + _crucibleFlameVal * _crucibleBellowAdditionalRate;
        _coalEmission.rateOverTime = _smelter.currentHeat * _crucibleBaseEmitRate + _crucibleFlameVal * _crucibleBellowAdditionalRate;
        _chimneyEmission.rateOverTime = _smelter.currentHeat * _chimneyBaseEmitRate;
        _crucibleSparkEmission.rateOverTime = _crucibleSparkCurve.Evaluate(_smelter.currentHeat) * _crucibleSparkRate;
        _coalGlows.opacity = _smelter.currentHeat;
        _crucibleGlows.opacity = Mathf.Max(_smelter.currentHeat, _crucibleFlameVal);

        // The status light eases toward the chosen color by 8 times deltaTime each frame, and the
        // idle mode's black fades it out.
        _gameplayStatus.color = Color.Lerp(_gameplayStatus.color, crucibleLightColor, Time.deltaTime * 8f);
    }

    public void StartBellowBlow()
    {
        StartCoroutine(BellowBlow());
    }

    public IEnumerator BellowBlow()
    {
        float t = 0;
        SFX.PlaySound(_bellowFireBurstSound);
        while (t < 1f)
        {
            // t runs from 0 to 1 over _bellowBlowCurveSeconds, and the last sample can fall just
            // past 1.
            t += Time.deltaTime / _bellowBlowCurveSeconds;
            _crucibleFlameVal = _bellowBlowCurve.Evaluate(t);
            yield return null;
        }
    }
}
