using UnityEngine;

public class FX_PlanetaryArcOverTime : MonoBehaviour
{
    public float _startTime; //time of day. float representation from 0.0f to 24.0f
    public float _endTime; //time of day. float representation from 0.0f to 24.0f
    public AnimationCurve _xOffset; //time progresses from start time to end time from zero to 1.0f
    public float _xScale; //offset multiplier
    public AnimationCurve _yOffset; //time progresses from start time to end time from zero to 1.0f
    public float _yScale; //offset multiplier
    private FX_VolumeLightPostProcess _postEffect;
    public float _horizonPoint;
    public float _planetRadius;

    void Start()
    {
        _postEffect = GameUtil.mainCamera.GetComponentInChildren<FX_VolumeLightPostProcess>();
        _horizonPoint = 15.04f;
    }

    private void LateUpdate()
    {
        // Leaves the planet where it is while a level is loading.
        if (LevelTransitioner.GetInstance().isLoading) return;

        // Progress runs from 0 at _startTime to 1 at _endTime. Both curves are sampled with it,
        // e.g. a curve value of 0.5 with _xScale 20 places x at 10.
        var aTimeProgress = GameUtil.DayScheduleManager.GetTimeProgress(_startTime, _endTime, true);
        // z is kept from the current local position; only x and y follow the arc.
        var aPlanetPos = transform.localPosition;
        aPlanetPos.x = _xOffset.Evaluate(aTimeProgress) * _xScale;
        aPlanetPos.y = _yOffset.Evaluate(aTimeProgress) * _yScale;
        transform.localPosition = aPlanetPos;
    }
}
