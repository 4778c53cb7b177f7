/*
 * Draws a path as cloned line and point objects, one pair per segment. The pairs are kept in two
 * parallel lists, where index i in _navLines and _navPoints belongs to the same segment. A new
 * segment is tinted and scaled as unconfirmed unless it is flagged confirmed. ConfirmPath and
 * DeconfirmPath move every pair to white at scale 1, or back again. Every change and every removal
 * goes through the FX_UITrajectoryElement on each clone, either Wiggle or AnimatedDelete.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_NavTrajectoryPath : MonoBehaviour
{
    public GameObject       _navLineObject;
    public GameObject       _navPointObject;

    [System.NonSerialized]
    public List<Transform>  _navLines = new List<Transform>();
    [System.NonSerialized]
    public List<Transform>  _navPoints = new List<Transform>();

    public Color            _unconfirmedTintColor;
    public float            _unconfirmedScalar;

    void Awake() {
        // The lists are replaced here, in addition to their field initializers.
        _navLines = new List<Transform>();
        _navPoints = new List<Transform>();       
    }

    public void AddNavLine(Vector3 from, Vector3 to, bool isConfirmed = false)
    {
        // Both templates must carry an FX_UITrajectoryElement, because the code below reads it
        // without a null check.
        GameObject lineObject = GameObject.Instantiate(_navLineObject, from, Quaternion.identity, transform);

        lineObject.SetActive(true);
        // The line is stretched along its local x to the 2D distance, at a fixed thickness of
        // 0.04. From (0,0) to (3,4), for example, gives an x scale of 5.
        Vector3 lineScale = new Vector3( Vector2.Distance( from, to ), 0.04f, 1 );
        // Overwriting localPosition means from and to are treated as coordinates local to this
        // transform, not as world positions.
        lineObject.transform.localPosition = from;
        // Setting transform.right turns the line's local x axis to point from the start toward the
        // end.
        lineObject.transform.right = (to - from).normalized;
        lineObject.transform.localScale = lineScale;

        _navLines.Add(lineObject.transform);

        GameObject pointObject = GameObject.Instantiate(_navPointObject, to, Quaternion.identity, transform) as GameObject;
        pointObject.transform.localPosition = to;
        pointObject.SetActive(true);

        _navPoints.Add(pointObject.transform);

        FX_UITrajectoryElement _lineFX = lineObject.GetComponent<FX_UITrajectoryElement>();
        FX_UITrajectoryElement _pointFX = pointObject.GetComponent<FX_UITrajectoryElement>();

        // For an unconfirmed segment, the color is set both immediately and as the goal, so it
        // shows the tint without fading from the template color. The scale only receives a goal
        // value.
        if (!isConfirmed) {
            _lineFX._colorGoal = _unconfirmedTintColor;
            _pointFX._colorGoal = _unconfirmedTintColor;
            _lineFX._spriteRenderer.color = _unconfirmedTintColor;
            _pointFX._spriteRenderer.color = _unconfirmedTintColor;
            _lineFX._scaleMultGoal = _unconfirmedScalar;
            _pointFX._scaleMultGoal = _unconfirmedScalar;
        }

        _lineFX.Wiggle();
        _pointFX.Wiggle();
    }

    public void ClearAllNavLines() {
        if (_navLines != null) {
            // Each element gets its delete animation before the list drops its reference to it.
            foreach (Transform line in _navLines) {
                line.GetComponent<FX_UITrajectoryElement>().AnimatedDelete();
            }
            _navLines.Clear();
        }

        if (_navPoints != null) {
            foreach (Transform point in _navPoints) {
                point.GetComponent<FX_UITrajectoryElement>().AnimatedDelete();
            }
            _navPoints.Clear();
        }
    }

    public void ClearNavLineAtIndex(int index)
    {
        // The index is checked against _navPoints only, which relies on both lists having the same
        // length.
        if (index >= 0 && index < _navPoints.Count)
        {
            _navLines[index].GetComponent<FX_UITrajectoryElement>().AnimatedDelete();
            _navLines.RemoveAt(index);
            _navPoints[index].GetComponent<FX_UITrajectoryElement>().AnimatedDelete();
            _navPoints.RemoveAt(index);
        }
    }

    public void ConfirmPath() {
        // The loop is bounded by _navPoints.Count and reads _navLines at the same index.
        for (int i = 0; i < _navPoints.Count; i++) { 
            FX_UITrajectoryElement _lineFX = _navLines[i].GetComponent<FX_UITrajectoryElement>();
            FX_UITrajectoryElement _pointFX = _navPoints[i].GetComponent<FX_UITrajectoryElement>();
            _lineFX._colorGoal = Color.white;
            _pointFX._colorGoal = Color.white;
            _lineFX._scaleMultGoal = 1;
            _pointFX._scaleMultGoal = 1;
            _lineFX.Wiggle();
            _pointFX.Wiggle();
        }
    }

    public void DeconfirmPath() {
        for (int i = 0; i < _navPoints.Count; i++) {
            FX_UITrajectoryElement _lineFX = _navLines[i].GetComponent<FX_UITrajectoryElement>();
            FX_UITrajectoryElement _pointFX = _navPoints[i].GetComponent<FX_UITrajectoryElement>();
            _lineFX._colorGoal = _unconfirmedTintColor;
            _pointFX._colorGoal = _unconfirmedTintColor;
            _lineFX._scaleMultGoal = _unconfirmedScalar;
            _pointFX._scaleMultGoal = _unconfirmedScalar;
            _lineFX.Wiggle();
            _pointFX.Wiggle();
        }
    }
}
