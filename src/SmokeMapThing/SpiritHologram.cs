/*
 * Drives a hologram's material copies, taken from its MaterialSwap_tk2d scripts, with two light
 * positions and radii plus an energyLevel mapped through animation curves, and animates flare
 * sprites from that level. Reveal is a coroutine cutscene: about 4 s of energy ramp-up, a 1 s
 * wait, 3 s of growing sparkles and random screen flashes, then 1 s held white with the hologram
 * made transparent, finishing by hiding flares and invoking onCutsceneFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SpiritHologram : MonoBehaviour
{
    public MaterialSwap_tk2d materialSwapScript;
    public List<MaterialSwap_tk2d> _additionalMaterialSwapScript = new List<MaterialSwap_tk2d>();
    private List<Material> _matInstances = new List<Material>();

    public float yOffset;


    public bool      _findColorFromPalette;
    public Color     _fromColorToUse;
    public PaletteSwap _paletteSwap;
    public Color     _tintColor; 

    Transform _playerPos;
    Transform _catPos;

    Color cylevoColor;
    Color storedColor;

    public float energyLevel;

	// Use this for initialization
	void Start () 
    {
        _matInstances.Clear();
        // GetMatInstance creates lazily, so these are the same copies the swap scripts put on
        // their renderers whichever Start runs first.
        _matInstances.Add(materialSwapScript.GetMatInstance());
        foreach (MaterialSwap_tk2d m in _additionalMaterialSwapScript)
        {
            _matInstances.Add(m.GetMatInstance());
        }


        _playerPos = GameUtil.PlayerObject.transform;
        _catPos = GameUtil.CatObject.transform;



        if (_findColorFromPalette) 
        {
            Color lookUpColor = Color.white;
            // The last palette entry whose fromColor matches wins; with none, the colour stays
            // white. Alpha is then forced opaque.
            for (int i = 0; i < _paletteSwap._paletteSwaps.Count; i++)
            {
                if (_paletteSwap._paletteSwaps[i].fromColor== _fromColorToUse)
                {
                    lookUpColor = _paletteSwap.GetModifiedColor(_paletteSwap._paletteSwaps[i].toColor);
                }
            }
            lookUpColor.a = 1f;
            cylevoColor = lookUpColor;
            // storedColor keeps the original so Reveal can restore it after the white-out zeroes
            // alpha.
            storedColor = cylevoColor;
        } 
        else 
        {
            cylevoColor     = _tintColor;
            storedColor   = cylevoColor;
        }
        foreach (Material m in _matInstances)
        {
            m.SetColor("_ColorMult", cylevoColor);
        }

        // The emission module is a handle into the particle system, so later multiplier changes
        // affect the sparkles.
        sparkleEmission = sparkles.emission;

        foreach (AnimatedFlare f in flareArray)
        {
            f.sprite.enabled = false;
        }
    }

    public AnimatedFlare[] flareArray;
    public AnimationCurve shaderChange1;
    public AnimationCurve shaderChange2;
    public AnimationCurve flareOpacity;
    public AnimationCurve flareBoost;

    public AnimationCurve powerUpCurve;
    
    public ParticleSystem sparkles;
    public ParticleSystem residueSparkles;

    public UnityEvent onScreenGoesWhite;
    public UnityEvent onCutsceneFinished;
    ParticleSystem.EmissionModule sparkleEmission;

    // Update is called once per frame
    void Update () 
    {
        // Positions at y 800 or above are shifted down by 1000 before reaching the shader, e.g. y
        // 1005 becomes 5.
        Vector3 playerPos = _playerPos.position.y >= 800 ? _playerPos.position - new Vector3(0,1000, 0) : _playerPos.position;
        Vector3 catPos    = _catPos.position.y >= 800    ? _catPos.position - new Vector3(0,1000, 0) : _catPos.position;

        foreach (Material m in _matInstances)
        {
            m.SetVector("_LightPos1", playerPos);
            m.SetVector("_LightPos2", catPos);
            m.SetFloat("_Radius1", GameUtil.PlayerEverlightStats.CylevoRadius);
            m.SetFloat("_Radius2", GameUtil.CatEverlightStats.CylevoRadius);
            m.SetFloat("_YOffset", transform.position.y + yOffset);
            m.SetFloat("_LerpToCylevo", shaderChange1.Evaluate(energyLevel));
            m.SetFloat("_LerpToFinal", shaderChange2.Evaluate(energyLevel));
        }

        foreach (AnimatedFlare f in flareArray)
        {
            // Alpha eases from 0 to goalOpacity along flareOpacity, then a random flicker up to
            // flickerIntensity is subtracted; each flare also spins about z by spinSpeed degrees
            // per second.
            f.sprite.color = new Color(f.sprite.color.r, f.sprite.color.g, f.sprite.color.b, Mathf.Lerp(0, f.goalOpacity, flareOpacity.Evaluate(energyLevel)));
            f.sprite.color = new Color(f.sprite.color.r, f.sprite.color.g, f.sprite.color.b, f.sprite.color.a - UnityEngine.Random.Range(0, f.flickerIntensity));

            f.sprite.transform.Rotate(Vector3.forward, f.spinSpeed * Time.deltaTime);
        }
        

	}

    /// <summary>
    /// Starts the reveal without waiting for it; CylevoAppearSequence yields on Reveal instead.
    /// </summary>
    public void startRevealCutscene()
    {
        StartCoroutine(Reveal());
    }

    [Serializable]
    public class AnimatedFlare
    {
        public SpriteRenderer sprite;

        public float spinSpeed, goalOpacity, flickerIntensity;
    }

    public IEnumerator Reveal()
    {
        foreach (AnimatedFlare f in flareArray)
        {
            f.sprite.enabled = true;
            
        }

        sparkles.gameObject.SetActive(true);
        residueSparkles.gameObject.SetActive(false);
        sparkleEmission.rateOverTimeMultiplier = 0;
        GetComponent<ScreenShake>().enabled = false;

        cylevoColor = storedColor;
        foreach (Material m in _matInstances)
        {
            m.SetColor("_ColorMult", cylevoColor);
        }

        energyLevel = 0;
        
        // From here the first light follows the hologram itself instead of the player.
        _playerPos = transform;

        float t = 0;
        float tPowerUp = 4;

        ScreenLightFlash flash = GameUtil.mainCamera.GetComponent<ScreenLightFlash>();

        bool shakeFired = false;

        while (t < tPowerUp)
        {
            // Energy follows powerUpCurve over normalised time and is capped at 0.995; e.g. at t =
            // 2 s the curve is read at 0.5.
            energyLevel = Mathf.Clamp(powerUpCurve.Evaluate(t/tPowerUp), 0f, 0.995f);
            t += Time.deltaTime;
            yield return null;

            // Checked after the yield, this enables screen shake once, on the first frame energy
            // exceeds 0.75.
            if (shakeFired == false && energyLevel > 0.75f)
            {
            GetComponent<ScreenShake>().enabled = true;
                shakeFired = true;
            }

        }

        yield return new WaitForSeconds(1f);

        t = 0;
        float tFlash = 3f;
        float flashFuse = 0.1f;

        while (t < tFlash)
        {
            // Sparkle rate rises linearly to 50 over 3 s; every 0.1 to 0.2 s the flash is set to a
            // random value between half and all of the progress, e.g. at 1.5 s between 0.25 and
            // 0.5.
            sparkleEmission.rateOverTimeMultiplier = t/tFlash*50;

            t += Time.deltaTime;

            flashFuse -= Time.deltaTime;
            if (flashFuse <= 0)
            {
                flashFuse = UnityEngine.Random.Range(0.1f, 0.2f);
                flash.flashAmount = UnityEngine.Random.Range(t/tFlash/2f, t/tFlash);
            }

            yield return null;
        }

        
        onScreenGoesWhite.Invoke();
        t = 0;
        float tTiming = 1f;
        while (t < tTiming)
        {
            // For 1 s, each frame keeps the flash full, the hologram transparent and energy at
            // zero, and swaps sparkles for residue sparkles.
            flash.flashAmount = 1f;

            t += Time.deltaTime;

            cylevoColor.a = 0;
            foreach (Material m in _matInstances)
            {
                m.SetColor("_ColorMult", cylevoColor);
            }
            energyLevel = 0;

            sparkles.gameObject.SetActive(false);
            residueSparkles.gameObject.SetActive(true);
            yield return null;
        }

        // Clean-up leaves flares hidden, emission off and shake disabled before signalling the
        // end.
        foreach (AnimatedFlare f in flareArray)
        {
            f.sprite.enabled = false;
            
        }
        sparkleEmission.rateOverTimeMultiplier = 0;
        GetComponent<ScreenShake>().enabled = false;
        onCutsceneFinished.Invoke();
        
    }
}
