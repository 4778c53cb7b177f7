/*
 * Fades in a glow on the material instances of MaterialSwap_tk2d components, centered on
 * _cylevoGlowOverlay. StartGlowAppearAnimation runs GlowAppearAnimation as a coroutine. Each frame
 * it advances a 0-to-1 timer by _glowAppearSpeed and writes the overlay position and a
 * curve-driven alpha into the main instance and every additional one. Start must run first so _mat
 * is cached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_SpiritDeathPortalEffects : MonoBehaviour
{
    public MaterialSwap_tk2d _glowMatSwap;

    public List<MaterialSwap_tk2d> _glowMatSwapAdditional; //for particles

    public Transform _cylevoGlowOverlay;

    private float _glowTransitionHeight = 12.0f;

    public float _glowAppearSpeed;

    public AnimationCurve _glowGrowthCurve;

    public float _glowFinalRadius;

    private Material _mat;
    private float _glowRadius;

    private void Start()
    {
        _mat = _glowMatSwap.GetMatInstance();
        tk2dSprite c_Sprite = GetComponent<tk2dSprite>();
        _glowTransitionHeight = c_Sprite.GetBounds().extents.y + 10;

        // A null list is replaced with an empty one so the coroutine's foreach can run over it.
        if(_glowMatSwapAdditional == null)
        {
            _glowMatSwapAdditional = new List<MaterialSwap_tk2d>(4);
        }
    }

    private void Update()
    {
    }


    public IEnumerator GlowAppearAnimation()
    {
        float aCurTime = 0.0f;

        while(aCurTime < 1.0f)
        {
            // Example: with _glowAppearSpeed 2 the loop lasts about half a second. The final step
            // can overshoot 1, and the curve is then evaluated at that overshoot.
            aCurTime += Time.deltaTime * _glowAppearSpeed;
            _glowRadius = _glowGrowthCurve.Evaluate(aCurTime) * _glowFinalRadius;

            //MAIN MAT SWAP
            _mat.SetVector("_LightPos1", new Vector4(_cylevoGlowOverlay.position.x, _cylevoGlowOverlay.position.y, 0, 0));
            Color aLightGlowColor = _mat.GetColor("_ColorMult");
            // Only the alpha of _ColorMult follows the growth curve; its RGB is read back and
            // kept.
            aLightGlowColor.a = _glowGrowthCurve.Evaluate(aCurTime);
            _mat.SetColor("_ColorMult", aLightGlowColor);

            //PARTICLE CHANGES
            foreach (MaterialSwap_tk2d aMatSwapAdditional in _glowMatSwapAdditional)
            {
                Material aAdditionalInstance = aMatSwapAdditional.GetMatInstance();
                aAdditionalInstance.SetVector("_LightPos1", new Vector4(_cylevoGlowOverlay.position.x, _cylevoGlowOverlay.position.y, 0, 0));
                Color aAdditionalLightGlowColor = aAdditionalInstance.GetColor("_ColorMult");
                aAdditionalLightGlowColor.a = _glowGrowthCurve.Evaluate(aCurTime);
                aAdditionalInstance.SetColor("_ColorMult", aAdditionalLightGlowColor);
            }

            yield return null;
        }
    }

  
    public void StartGlowAppearAnimation()
    {
        StartCoroutine(GlowAppearAnimation());
    }

}
