/*
 * Draws the planned trip on the nav map each frame from the state held by GameUtil.NavSystem. That
 * state covers a straight line sprite from origin to destination, a pulsing destination marker, a
 * click arrow that fades out, a flow indicator sliding along the current segment, and the boat
 * icon turning toward NavSystem.direction at a capped rate. A new trip is detected when the line
 * sprite's position no longer matches the trip origin, which replays the click particles and
 * resets the timers. When origin and destination are within 0.1 of each other, the line is hidden
 * and the fade timer runs down.
 */
using UnityEngine;
using UnityEngine.U2D;

public class NavTrajectory : MonoBehaviour {

    public SpriteRenderer _boat;
    public SpriteShapeController _line;
    public SpriteShapeController _lightLine;
    public SpriteShapeRenderer _lineRen;

    public Transform _xAxisLine;
    public Transform _yAxisLine;
    private Material _lineRenMat;

    /// <summary>
    /// Each timer runs from 0 to 1; _fadeTimer fades the trip in and out, and _fadeTimerOneWay
    /// fades the click arrow.
    /// </summary>
    private float _fadeTimer;
    private float _fadeTimerOneWay;
    private float _flowTimer;

    private float _PulseTimer;

    public SpriteRenderer _markerPoint;
    public SpriteRenderer _markerPointPulse;
    private Color markerOriginalColor;

    public GameObject _onClickArrow;
    public SpriteRenderer _onClickArrowRenderer;

    public SpriteRenderer _flowIndicator;
    public AnimationCurve _flowIndicatorOpacity;
    public Transform _boatIcon;
    public ParticleSystem _destinationClickParticles;
    public SpriteRenderer _navTrajectoryLineSprite;
    public ParticleSystem _destinationHighlightParticles;

    private bool _isBoatAligned;
    public bool isBoatAligned { get { return _isBoatAligned; } }

    Vector3 fromPoint = Vector3.zero;
    Vector3 toPoint = Vector3.zero;

    void Start () {
        // Keeps the marker's color at full opacity for later blending, then hides the marker until
        // a trip starts.
        markerOriginalColor = new Color(_markerPoint.color.r, _markerPoint.color.g, _markerPoint.color.b, 1f);
        _markerPoint.color = new Color(_markerPoint.color.r, _markerPoint.color.g, _markerPoint.color.b, 0f);
    }
    
    void Update () {
        NavSystem navSystem = GameUtil.NavSystem;

        if (navSystem == null)
        {
            return;
        }

        if( Vector2.Distance(GameUtil.NavSystem.origin,GameUtil.NavSystem.destination) > 0.1f)
        {

            fromPoint = navSystem.origin;
            toPoint = navSystem.destination;

            // The line sprite still sits at the previous origin until this branch moves it, so
            // this runs once for each newly planned trip.
            if (_navTrajectoryLineSprite.transform.localPosition != fromPoint)
            {
                _destinationClickParticles.transform.localPosition = toPoint;
                _destinationClickParticles.Play();

                _navTrajectoryLineSprite.transform.localPosition = fromPoint;
                _navTrajectoryLineSprite.enabled = true;

                // Stretches the line along its local x axis to the trip length at a fixed
                // thickness of 0.04.
                Vector3 scale = new Vector3(Vector2.Distance(fromPoint, toPoint), 0.04f, 1);

                _navTrajectoryLineSprite.transform.right = (toPoint - fromPoint).normalized;
                _navTrajectoryLineSprite.transform.localScale = scale;

                _markerPoint.transform.localPosition = toPoint;
                _onClickArrow.transform.localPosition = toPoint;
                _markerPoint.color = new Color(_markerPoint.color.r, _markerPoint.color.g, _markerPoint.color.b, 0f);

                // The trip fades in from zero, the click arrow starts fully opaque, and the pulse
                // starts halfway through its cycle.
                _fadeTimer = 0;
                _fadeTimerOneWay = 1;
                _flowTimer = 0;
                _PulseTimer = 0.5f;
            }

            _boat.transform.localPosition = navSystem.boatPosition;

            // Fades in over about a third of a second.
            _fadeTimer = Mathf.Clamp01(_fadeTimer + Time.deltaTime * 3f);

            // The flow indicator only starts looping, once per second, after the fade-in
            // completes.
            if (Mathf.Approximately(_fadeTimer, 1f))
            {
                _flowTimer = Mathf.Repeat(_flowTimer + Time.deltaTime, 1f);
            }

        } else {
            // Fades out over one second, while the flow indicator runs to the end of its path and
            // stops there instead of wrapping.
            _fadeTimer = Mathf.Clamp01(_fadeTimer - Time.deltaTime);
            _flowTimer = Mathf.Clamp01(_flowTimer + Time.deltaTime);
            _navTrajectoryLineSprite.enabled = false;
            _boat.transform.localPosition = GameUtil.NavSystem.boatPosition;
        }

        _PulseTimer = Mathf.Repeat(_PulseTimer + Time.deltaTime, 1f);

        _fadeTimerOneWay = Mathf.Clamp01(_fadeTimerOneWay - Time.deltaTime);
        _onClickArrowRenderer.color = new Color(_onClickArrowRenderer.color.r, _onClickArrowRenderer.color.g, _onClickArrowRenderer.color.b, _fadeTimerOneWay);

        Vector3 markerScale = _markerPointPulse.transform.localScale;
        // Pulse ring grows from 0 to 0.05 each second.
        _markerPointPulse.transform.localScale = new Vector3(_PulseTimer * 0.05f, _PulseTimer * 0.05f, markerScale.z);
        _markerPoint.color = Color.Lerp(Color.black, markerOriginalColor, _flowIndicatorOpacity.Evaluate(_PulseTimer));
        _markerPointPulse.color = new Color(  _markerPointPulse.color.r,
                                                _markerPointPulse.color.g,
                                                _markerPointPulse.color.b,
                                                _flowIndicatorOpacity.Evaluate(_PulseTimer) * _fadeTimer);

        // Replaces the alpha from the blend above, so the marker's visibility follows the fade
        // timer at three times its rate.
        _markerPoint.color = new Color(_markerPoint.color.r, _markerPoint.color.g, _markerPoint.color.b, Mathf.Clamp01(_fadeTimer * 3f) );

        _markerPointPulse.transform.position = _markerPoint.transform.position;

        _lineRen.sortingLayerName = "Foreground";

        _flowIndicator.transform.localPosition = Vector2.Lerp(  GameUtil.NavSystem.currentOriginWaypoint,
                                                                GameUtil.NavSystem.currentDestinationWaypoint,
                                                                _flowTimer);
        Color c = _flowIndicator.color;
        _flowIndicator.color = new Color(c.r, c.g, c.b, _flowIndicatorOpacity.Evaluate(_flowTimer));

        Vector2 boatDirection = GameUtil.NavSystem.direction;

        // SignedAngle returns degrees, so this holds the target heading in degrees.
        float desiredRad = Vector2.SignedAngle(Vector2.right, boatDirection);
        float boatTurningRate = 90f;   // speed in degrees per seconds

        // DeltaAngle gives the shortest signed difference in the range -180 to 180, so the icon
        // always turns the short way round.
        float difference = Mathf.DeltaAngle(desiredRad, _boatIcon.eulerAngles.z);
        // Caps each step at 90 degrees per second and never overshoots; for example, 30 degrees
        // off at a 0.1 s frame turns 9 degrees.
        float finalBoatTurningRate = Mathf.Min(boatTurningRate * Time.deltaTime,
                                                Mathf.Abs(difference));

        // The 0.0001 tolerance decides when the icon counts as aligned; a positive difference
        // means the icon's angle is ahead of the target, so it turns back.
        if (difference > 0.0001f)
        {
            _boatIcon.Rotate(Vector3.back, finalBoatTurningRate);
            _isBoatAligned = false;

        } else if (difference < -0.0001f) {
            _boatIcon.Rotate(Vector3.forward, finalBoatTurningRate);
            _isBoatAligned = false;
        }
        else
        {
            _isBoatAligned = true;
        }
    }

    private void OnDestroy()
    {
        if(_lineRenMat != null)
        {
            Destroy(_lineRenMat);
        }
    }
	
}
