/*
 * Pins the first and last points of a SpriteShape spline to two endpoint transforms and bends the
 * rope by rotating the first point's right tangent. LateUpdate re-pins the endpoints each frame
 * while _updateSelf is set. The bend comes only from external calls to UpdateVisuals, which steps
 * a damped spring angle toward a goal taken from _tension through a slack curve.
 */
using UnityEngine;
using UnityEngine.U2D;

[RequireComponent(typeof(SpriteShapeController))]
public class RopeRenderer : MonoBehaviour
{
    #region properties

    public Transform _endpoint1;
    public Transform _endpoint2;
    [HideInInspector]
    [Tooltip("The number of sprites in the sprite shape controller. This information is not available through it's api")]
    public SpriteShapeController _spline;
    /// <summary>
    /// Kept in 0..1 by SetTension.
    /// </summary>
    [HideInInspector] public float _tension;

    #region interaction

    [HideInInspector] public bool _updateSelf = true;

    #endregion

    #endregion

    public float droopMult;

    public CurveData fishingLineSlackCurve;
    
    /// <summary>
    /// Current tangent rotation in degrees; angVel is its change per UpdateVisuals call.
    /// </summary>
    public float ang;
    public float angVel;
    public float angGoal;
    public float angAmount;
    
    public float lineElastic;
    public float drag;
    
    #region Unity Methods

    #region public methods

    public void SetColor(Color color)
    {
        if (_spline == null)
        {
            return;
        }

        // Reading the existing block first keeps other properties already set on the renderer.
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        _spline.spriteShapeRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor("_Color", color);
        _spline.spriteShapeRenderer.SetPropertyBlock(propertyBlock);
    }

    public void SetTension(float tension)
    {
        tension = Mathf.Clamp01(tension);
        _tension = tension;
    }

    /// <summary>
    /// Rotates counterclockwise by angle degrees in the XY plane and drops z, e.g. (1,0) about the
    /// origin by 90 gives about (0,1).
    /// </summary>
    public static Vector3 rotatePoint(Vector3 point, Vector3 center, float angle)
    {
        angle *= Mathf.Deg2Rad;

        float x = (Mathf.Cos(angle) * (point.x - center.x)) 
                  - (Mathf.Sin(angle) * (point.y - center.y))
                  + center.x;
        
        float y = (Mathf.Sin(angle) * (point.x - center.x))
                  + (Mathf.Cos(angle) * (point.y - center.y)) 
                  + center.y;
        
        return new Vector3(x, y);
    } 

    public void UpdateVisuals()
    {
        UpdateEndpoints();

        if (_spline == null)
        {
            return;
        }

        Vector3 point1 = _endpoint1.position;
        Vector3 point2 = _endpoint2.position;

        Vector3 mid = Vector3.Lerp(point1, point2, 0.5f);

        // E.g. a curve value of 0.25 and angAmount 40 give angGoal 30.
        angGoal = (1f - fishingLineSlackCurve.curve.Evaluate(_tension)) * angAmount;
        // The spring steps once per call, not scaled by frame time.
        angVel += (angGoal - ang) * lineElastic;
        ang += angVel;
        angVel *= drag;

        // Sets the stiffness for the next call; at full tension stiffness drops to 0.4 and drag
        // becomes 0.8.
        lineElastic = Mathf.Clamp(_tension, 0.5f, 0.8f);
        if (Mathf.Approximately(_tension, 1f))
        {
            lineElastic = 0.4f;
            drag = 0.8f;
        }
        
        // The tangent is half the endpoint-to-endpoint vector, rotated by ang.
        Vector3 goal = rotatePoint(mid - point1, Vector3.zero, ang);
        _spline.spline.SetRightTangent(0, goal);
        _spline.isDirty = true;
    }

    #endregion

    #region private methods

    private void Awake()
    {
        _spline = GetComponent<SpriteShapeController>();
    }

    private void LateUpdate()
    {
        if (_updateSelf)
        {
            UpdateEndpoints();
        }
    }

    private void OnEnable()
    {
        _spline = GetComponent<SpriteShapeController>();
        // _spline must be assigned first because UpdateEndpoints uses it.
        UpdateEndpoints();
    }

    private void UpdateEndpoints()
    {
        // With either endpoint missing, the spline points stay where they are.
        if (_endpoint1 != null && _endpoint2 != null)
        {
            _spline.spline.SetPosition(0, transform.InverseTransformPoint(_endpoint1.position));
            _spline.spline.SetPosition(_spline.spline.GetPointCount() - 1, transform.InverseTransformPoint(_endpoint2.position));
        }
    }

    #endregion
    #endregion
}
