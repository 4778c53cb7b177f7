using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Handles controlling the trail between a ConversationBubble and a target (talker, etc.)
/// </summary>
[ExecuteAlways]
public class ConversationBubbleTrail : MonoBehaviour{
    /// <summary>
    /// Trail drawn as a two-point sprite-shape spline between two anchors. ExecuteAlways keeps it
    /// updated in edit mode as well.
    /// </summary>
    public Transform _trailStartAnchor; // The fixed target of the tail (us)
    public Transform _trailEndAnchor; // The target of the trail (bubble, speaker)

    public SpriteShapeController _spriteShapeController;

    // This scales the tapering effect.
    [Range(0,1)]
    [Tooltip("The % of tapering applied to the end of the trail")]
    public float _tapering = 1;

    // The distance of the trail effects the detail of the movement to reduce jaggedness in larger trails
    [Range(1,32)]
    [Tooltip("Scales the detail of the trail")]
    public int _vertices = 5;

    // The direction the curve faces at the start anchor position. Used for facing direction of the curve
    // relative to where the anchor and target are trying to point
    [Tooltip("The facing of the curve leaving the start anchor in standard degrees")]
    public float _curvatureTheta = 270;

    // Extra curvature added per unit of distance between the anchors
    [Tooltip("The total curvature = _curvatureStrength + _curvatureDistanceScalingFactor * distance")]
    public float _curvatureDistanceScalingFactor = .5f;

    //The strength of the influence to enforce _curvatureTheta with
    [Tooltip("How strongly the curve is enforced")]
    public float _curvatureStrength;

    // Cache the calc
    private Vector3 _cachedTangent;
    private float _lastCurvature;
    private float _lastStrength;
    private float _lastScaling;
    private float _lastDist;

    private void Update() {
        // flashing issues when this is handled by Update() in play mode because it actually updates after
        // the render pass .. in editor mode this will visually correct the sprite shape before it renders
        if (!Application.isPlaying) {
            UpdateSpriteShapeController();
        }        
    }

    // Editor mode uses Update. LateUpdate runs after all animations have completed for an object 
    // allowing accurate positioning. Animations will also override this but can do so and the 
    // tail would be visually incorrect as the tail is not controlled by physics.
    private void LateUpdate(){
        if (Application.isPlaying) {
            UpdateSpriteShapeController();
        }
    }

    private void UpdateSpriteShapeController() {
        // If anchors are not assigned, dont try to adjust (trail will fail silently)
        if (_trailEndAnchor == null || _trailStartAnchor == null) {
            return;
        }

        // Assign values to spriteshape
        // Ensure enough points for spriteshape
        if (_spriteShapeController.spline.GetPointCount() != 2) { 
            _spriteShapeController.spline.Clear();
            _spriteShapeController.spline.InsertPointAt(0, Vector3.one * 1);
            _spriteShapeController.spline.InsertPointAt(0, Vector3.one * 2);
        }

        // Ensure first point always in right tangent mode
        if (_spriteShapeController.spline.GetTangentMode(0) != ShapeTangentMode.Continuous) {
            _spriteShapeController.spline.SetTangentMode(0, ShapeTangentMode.Continuous);
        }

        // Cache curvature tangent for comparison
        if (Mathf.Abs(_curvatureTheta - _lastCurvature) > 0.01f ||
            Mathf.Abs(_curvatureStrength - _lastStrength) > .01f ||
            Mathf.Abs(_curvatureDistanceScalingFactor - _lastScaling) > .01f ||
            Mathf.Abs(Vector2.Distance(_trailEndAnchor.position, _trailStartAnchor.position) - _lastDist) > .01f
            ) {
            _lastDist = Vector2.Distance(_trailStartAnchor.position, _trailEndAnchor.position);
            float curvRad = _curvatureTheta * Mathf.Deg2Rad;
            _cachedTangent = new Vector3(Mathf.Cos(curvRad), Mathf.Sin(curvRad));
            _cachedTangent *= (_curvatureStrength + _lastDist * _curvatureDistanceScalingFactor);
            _lastCurvature = _curvatureTheta;
            _lastStrength = _curvatureStrength;
            _lastScaling = _curvatureDistanceScalingFactor;
        }

        // Update the positions of the control points of the trail relative to the object it is attached to
        Vector3 localPosition = transform.InverseTransformPoint(_trailStartAnchor.position);
        _spriteShapeController.spline.SetPosition(0, localPosition);
        localPosition = transform.InverseTransformPoint(_trailEndAnchor.position);
        _spriteShapeController.spline.SetPosition(1, localPosition);

        // Tapering
        _spriteShapeController.spline.SetHeight(1, Mathf.Clamp(1 - _tapering, 0.01f, 1));

        // Curvature
        _spriteShapeController.spline.SetRightTangent(0, _cachedTangent);

        // Vertices
        _spriteShapeController.splineDetail = _vertices;

        // Forces the sprite shape to regenerate with the new points.
        _spriteShapeController.isDirty = true;
    }

    private void Reset() {
        // Fills the controller when the component is added or reset.
        _spriteShapeController = GetComponent<SpriteShapeController>();
    }
}
