/*
 * Runs three independent lighthouse effects as coroutines: a fog circle that grows alongside a
 * reveal flare, a spin flare, and a one-by-one reveal of navigation destinations. Each Play method
 * starts a new coroutine, so overlapping calls would write to the same transforms at the same
 * time. The two flare animations divide elapsed time by their configured duration to get a
 * normalized time, then sample their curves with it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_LighthouseMapReveal : MonoBehaviour {

    public Transform _revealCircle;
    public float _revealTime;
    public float _revealRadius;
    public GameObject _objectWithVisibilityScriptsToFire;
    public ParticleSystem _revealParticles;

    public Transform _lighthouseRevealVFXHolder; 
    public FX_LightFlare _lighthouseRevealVFXLight;
    public AnimationCurve _LightVFXScaleCurve;
    public float _LightVFXScaleMult;
    public AnimationCurve _LightVFXOpacityCurve;

    public Transform _lighthouseSpinVFXHolder;
    public FX_LightFlare _lighthouseSpinVFXLight;
    public AnimationCurve _SpinLightVFXScaleCurve;
    public float _SpinLightVFXScaleMult;
    public AnimationCurve _SpinLightVFXOpacityCurve;

    public float _spinTime;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
    }

    public void PlayRevealPoints() {
        StartCoroutine(RevealPoints());
    }
    public void PlaySpinLight()
    {
        StartCoroutine(SpinLight());
    }

    IEnumerator RevealPoints() {

        // Every AddNavDestinationVisibility component on the target object is revealed in the
        // order GetComponents returns them.
        AddNavDestinationVisibility[] revealArray = _objectWithVisibilityScriptsToFire.GetComponents<AddNavDestinationVisibility>();

        foreach (AddNavDestinationVisibility reveal in revealArray) {
            // The destination key is cast to string and looked up on the nav map, and the particle
            // burst moves to that destination's position.
            Vector3 pos = GameUtil.NavSystem._navMap.GetDestination((string)reveal._destination).transform.position;
            _revealParticles.transform.position = pos;

            _revealParticles.Play();
            // The burst plays and the component is enabled 0.05 s later, so each destination takes
            // 0.1 s. For example, five components take 0.5 s before visibility is recomputed.
            yield return new WaitForSeconds(0.05f);

            reveal.enabled = true;
            yield return new WaitForSeconds(0.05f);
        }
        // Visibility is recomputed once, after every component has been enabled.
        GameUtil.NavSystem._navMap.AdjustDestinationVisibility();
    }

    IEnumerator SpinLight()
    {
        float t = 0f;
        float tNorm = 0f;

        // With _spinTime at zero, t/0 is infinite after the first frame, so the loop runs only
        // once.
        while (tNorm < 1f)
        {
            t += Time.deltaTime;
            tNorm = (t/_spinTime);
            float scale = _SpinLightVFXScaleCurve.Evaluate(tNorm);
            float size = scale * _SpinLightVFXScaleMult;

            _lighthouseSpinVFXHolder.localScale = new Vector3(size, size, 1);
            // The holder follows this object's position on every frame of the animation.
            _lighthouseSpinVFXHolder.transform.position = transform.position;
            _lighthouseSpinVFXLight.opacity = _SpinLightVFXOpacityCurve.Evaluate(tNorm);
            yield return null;
        }

    }

    public void PlayReveal() {
        StartCoroutine(RevealFowCircle());
    }

    IEnumerator RevealFowCircle() {
        
        float t = 0f;
        float tNorm = 0f;


        _revealParticles.Play();
        while (tNorm < 1f) {
            t += Time.deltaTime;
            tNorm = (t/_revealTime);

            // Clamp01 holds the circle at exactly _revealRadius on the last frame, where tNorm can
            // overshoot 1. SmoothStep eases the growth, so tNorm 0.5 gives half the radius.
            float scale = Mathf.SmoothStep(0, _revealRadius, Mathf.Clamp01(tNorm));
            _revealCircle.localScale = new Vector3(scale, scale, 1);

            // The light curves are sampled unclamped, so the last frame may evaluate slightly past
            // 1.
            float lightScale = _LightVFXScaleCurve.Evaluate(tNorm);
            float lightSize = lightScale * _LightVFXScaleMult;

            _lighthouseRevealVFXHolder.localScale = new Vector3(lightSize, lightSize, 1);
            _lighthouseRevealVFXHolder.transform.position = transform.position;
            _lighthouseRevealVFXLight.opacity = _LightVFXOpacityCurve.Evaluate(tNorm);
            yield return null;
        }
    }
}
