/*
 * Drives the camera's FX_VolumeLightPostProcess and the planet sprites from time-of-day schedules.
 * Each Update enables the post effect, then walks every schedule entry and gets its progress
 * through its time window from DayScheduleManager. Any entry with non-zero progress points the
 * post effect at its planet and sets ray intensity, ray color, sprite and glow colors. Each of
 * these values is blended between the entry and the override entry at the same index by
 * _overrideLerpValue. Start must run first so _postEffect is cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_PlanetaryVolumeLightSchedule : MonoBehaviour
{
    [System.Serializable]
    public class VolumeLightShedule
    {
        public SpriteRenderer planet;
        public Sprite planetSprite;

        public SpriteRenderer lowQualityGlow;
        public SpriteRenderer lowQualityGlow2;

        public Vector2 passPosDuringThisTime; //x : start time, y : end time.

        public AnimationCurve rayIntensityOverTime; //this curve controls volume light shader's rayIntensity properties

        public Gradient rayColorOverTime; //this gradient controls volume light shader's rayColor properties

        public Gradient spriteColorOverTime; //color of the rendering sprite itself

        public Gradient LowQualityGlowColorOverTime;
        public Gradient LowQualityGlowColorOverTime2;
    }

    /// <summary>
    /// Index-matched with _overrideVolumeLightTimes: Update reads the override entry at the same
    /// index, so that list needs at least as many entries as this one.
    /// </summary>
    public List<VolumeLightShedule> _volumeLightTimes;

    private FX_VolumeLightPostProcess _postEffect;

    public List<VolumeLightShedule> _overrideVolumeLightTimes;

    /// <summary>
    /// Blend weight from the base schedule (0) toward the override schedule (1) for intensity and
    /// colors; e.g. 0.25 gives 75% base and 25% override. Any value not approximately 0 also
    /// switches the planet sprite to the override's sprite.
    /// </summary>
    public float _overrideLerpValue;

    private void Start()
    {
        // Passing true lets the post effect be found even on an inactive child; Update then sets
        // it enabled every frame.
        _postEffect = GameUtil.mainCamera.GetComponentInChildren<FX_VolumeLightPostProcess>(true);
    }

    void Update()
    {
        _postEffect.enabled = true;
        for (int i = 0; i < _volumeLightTimes.Count; i++)
        {
            VolumeLightShedule aLightData = _volumeLightTimes[i];
            VolumeLightShedule aOverrideData = _overrideVolumeLightTimes[i];
            // Both glows have rendering turned off every frame before their colors are set below,
            // so only their color changes.
            SpriteRenderManager.SetRenderingEnabled(aLightData.lowQualityGlow, false);
            SpriteRenderManager.SetRenderingEnabled(aLightData.lowQualityGlow2, false);


            float t = GameUtil.DayScheduleManager.GetTimeProgress(aLightData.passPosDuringThisTime.x, aLightData.passPosDuringThisTime.y, true);
            // Progress of approximately zero skips the entry, so the post effect keeps whatever
            // another entry or an earlier frame set. If several entries are active in one frame,
            // the last one in the list wins.
            if (!Mathf.Approximately(t, 0.0f))
            {
                _postEffect._sunPosition = aLightData.planet.transform; //teleforce the volume light post process to trace current planet
                
                _postEffect._lightIntensity = Mathf.Lerp(aLightData.rayIntensityOverTime.Evaluate(t), aOverrideData.rayIntensityOverTime.Evaluate(t), _overrideLerpValue);
                _postEffect._lightColor = Color.Lerp(aLightData.rayColorOverTime.Evaluate(t), aOverrideData.rayColorOverTime.Evaluate(t), _overrideLerpValue);
                SpriteRenderManager.SetRenderingColor(aLightData.planet, Color.Lerp(aLightData.spriteColorOverTime.Evaluate(t), aOverrideData.spriteColorOverTime.Evaluate(t), _overrideLerpValue));

                SpriteRenderManager.SetRenderingColor(aLightData.lowQualityGlow, Color.Lerp(aLightData.LowQualityGlowColorOverTime.Evaluate(t), aOverrideData.LowQualityGlowColorOverTime.Evaluate(t), _overrideLerpValue));
                SpriteRenderManager.SetRenderingColor(aLightData.lowQualityGlow2, Color.Lerp(aLightData.LowQualityGlowColorOverTime2.Evaluate(t), aOverrideData.LowQualityGlowColorOverTime2.Evaluate(t), _overrideLerpValue));

                SpriteRenderManager.SetRenderingSprite(aLightData.planet, Mathf.Approximately(_overrideLerpValue, 0.0f) ? aLightData.planetSprite : aOverrideData.planetSprite);
            }
        }
    }
}
