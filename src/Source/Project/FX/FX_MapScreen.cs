/*
 * Moves two crosshair lines to the cursor's position, but only when UpdateCrosshair is called.
 * Update does nothing.
 */
using UnityEngine;

public class FX_MapScreen : MonoBehaviour {

    public Transform _cursor;
    public Transform _HorizontalLine;
    public Transform _VerticalLine;

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
    }

    public void UpdateCrosshair() {
        // The vertical line takes the cursor's x and the horizontal line takes its y. Their other
        // coordinates stay unchanged.
        _VerticalLine.position = new Vector3(_cursor.position.x, _VerticalLine.position.y, _VerticalLine.position.z);
        _HorizontalLine.position = new Vector3(_HorizontalLine.position.x, _cursor.position.y, _HorizontalLine.position.z);
    }
}
