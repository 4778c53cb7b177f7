/*
 * Update runs each frame and reads the looping day time. It finds the scheduled moments on each
 * side of that time, or the nearer of them plus the override, and passes the pair and a 0–1 weight
 * to Apply. Apply writes the result into shared state: the lut defines and lerp value of the
 * CameraLutLayerManager, the light intensity, the water colours, the sky material and the tag
 * colours. The sky colours go into a shared material asset, so every renderer using it changes
 * together.
 */
using System.Collections.Generic;
using UnityEngine;

// Changes the camera's LUTs, light, water and sky colours with the time of day: between two scheduled moments the
// LutTransitions of the first blend into the second's. An override moment (FX_OverrideEnvironment) blends in over
// the schedule while its lutTransitions is set, and back out when cleared.
public class ScheduleLutChange : MonoBehaviour
{
    [System.Serializable]
    public class LutMoment
    {
        public float time;
        public LutTransitions lutTransitions;
    }

    public List<LutMoment> _moments = new List<LutMoment>();
    public LutMoment _overrideMoment = new LutMoment();
    public float _overrideTransitionTime = 2f;
    public Material _skySharedMaterial;

    /// <summary>
    /// Weight of the override, from 0 to 1. It moves toward 1 while the override is set and toward
    /// 0 once it is cleared.
    /// </summary>
    private float _overrideLerp;
    /// <summary>
    /// Keeps the last override so the blend back out still has its data after
    /// _overrideMoment.lutTransitions becomes null.
    /// </summary>
    private LutTransitions _lastOverride;

    void Update()
    {
        CameraLutLayerManager lutManager = GameUtil.LutManager;
        if (lutManager == null || _moments.Count == 0 || GameUtil.DayScheduleManager == null)
        {
            return;
        }
        if (_overrideMoment.lutTransitions != null)
        {
            _lastOverride = _overrideMoment.lutTransitions;
        }
        float overrideGoal = _overrideMoment.lutTransitions != null ? 1f : 0f;
        // Moves 1/_overrideTransitionTime per second, so with 2 s it gains 0.5 each second. A zero
        // or negative time jumps straight to the goal.
        _overrideLerp = _overrideTransitionTime > 0f ? Mathf.MoveTowards(_overrideLerp, overrideGoal, Time.deltaTime / _overrideTransitionTime) : overrideGoal;

        float now = GameUtil.DayScheduleManager.loopingTime;
        // Sorts a copy every frame, so the serialized list can be in any order and stays
        // untouched.
        List<LutMoment> moments = new List<LutMoment>(_moments);
        moments.Sort((a, b) => a.time.CompareTo(b.time));
        // next is the first moment after now. With moments at 6, 12 and 20 and now at 8, next is
        // 12 and from is 6. With now at 22 none is later, so next wraps to 6 and from is 20, which
        // blends across the loop's end.
        int next = moments.FindIndex(m => m.time > now);
        if (next < 0)
        {
            next = 0;
        }
        LutMoment from = moments[(next + moments.Count - 1) % moments.Count];
        LutMoment to = moments[next];
        // With a single moment, from and to are the same and the blend is fully at that moment.
        float progress = from == to ? 1f : GameUtil.DayScheduleManager.GetTimeProgress(from.time, to.time, true);

        if (_overrideLerp > 0f && _lastOverride != null)
        {
            // While the override shows, it blends over whichever scheduled moment is nearer: from
            // below half progress, to otherwise.
            Apply(lutManager, progress < 0.5f ? from.lutTransitions : to.lutTransitions, _lastOverride, _overrideLerp);
        }
        else
        {
            Apply(lutManager, from.lutTransitions, to.lutTransitions, progress);
        }
    }

    void Apply(CameraLutLayerManager lutManager, LutTransitions first, LutTransitions second, float lerpValue)
    {
        if (first == null || second == null)
        {
            return;
        }
        foreach (LutChange endLutChange in second.lutChanges)
        {
            // A layer missing from the first set falls back to the end change itself, so that
            // layer shows the end LUT with no transition.
            LutChange beginLutChange = first.lutChanges.Find(p => p.lutLayerType == endLutChange.lutLayerType) ?? endLutChange;
            foreach (CameraLutLayerManager.CameraLutDefine define in lutManager._cameraLutDefines.FindAll(p => p._lutLayerType == endLutChange.lutLayerType))
            {
                define.lut1 = beginLutChange.lut;
                define.lut2 = endLutChange.lut;
                define.curve = endLutChange.transition;
            }
        }
        // The blend value kept in the lut manager is clamped to the range 0.00001–1, so it never
        // drops to zero.
        lutManager._lerpValue = Mathf.Clamp(lerpValue, 0.00001f, 1f);
        lutManager._lightIntensity = Mathf.Lerp(first.lightModifier, second.lightModifier, lerpValue);

        // An empty or missing water curve leaves the weight linear.
        float colorLerpValue = second.waterTransition != null && second.waterTransition.keys.Length > 0 ? second.waterTransition.Evaluate(lerpValue) : lerpValue;
        if (GameUtil.WaterShaderDataManager != null)
        {
            GameUtil.WaterShaderDataManager._frontWaterColor = Color.Lerp(first.frontWaterColor, second.frontWaterColor, colorLerpValue);
            GameUtil.WaterShaderDataManager._backWaterColor = Color.Lerp(first.backWaterColor, second.backWaterColor, colorLerpValue);
        }
        if (_skySharedMaterial != null)
        {
            float skyLerpValue = second.skyTransition != null && second.skyTransition.keys.Length > 0 ? second.skyTransition.Evaluate(lerpValue) : lerpValue;
            _skySharedMaterial.SetColor("_TopColor", Color.Lerp(first.skyTopColor, second.skyTopColor, skyLerpValue));
            _skySharedMaterial.SetColor("_BotColor", Color.Lerp(first.skyBottomColor, second.skyBottomColor, skyLerpValue));
        }
        foreach (ColorChange colorChange in second.colorChanges)
        {
            // A tag missing from the first set starts at its own end colour, so it does not
            // change.
            ColorChange initial = first.colorChanges.Find(p => p.colorChangeTag == colorChange.colorChangeTag);
            GameUtil.tagColorChanges.SetColor((int)colorChange.colorChangeTag, Color.Lerp(initial != null ? initial.color : colorChange.color, colorChange.color, lerpValue));
        }
    }
}
