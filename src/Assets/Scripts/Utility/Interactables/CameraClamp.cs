/*
 * Read-only interface for camera bounds, given as two corners and a validity flag.
 */
using UnityEngine;

public interface CameraClamp
{
    Vector2 topRightCameraClamp { get; }
    Vector2 bottomLeftCameraClamp { get; }
    bool isValid { get; }
}
