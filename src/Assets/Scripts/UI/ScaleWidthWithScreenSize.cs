/*
 * Once at Start, multiplies the object's x scale by the UI camera's TargetResolution aspect
 * divided by its NativeResolution aspect. For example, 1920x1080 over 1600x1200 gives 1.78 / 1.33,
 * about 1.33.
 */
using UnityEngine;

public class ScaleWidthWithScreenSize : MonoBehaviour
{
	void Start()
	{
        tk2dCamera cam = GameUtil.UICamera.GetComponentInParent<tk2dCamera>();
        Vector2 native_resolution = cam.TargetResolution;
        Vector2 current_resolution = cam.NativeResolution;

        Vector3 transform_local_scale = gameObject.transform.localScale;
        float x_scale = (native_resolution.x / native_resolution.y) / (current_resolution.x / current_resolution.y) * transform_local_scale.x;
        gameObject.transform.localScale = new Vector3(x_scale, transform_local_scale.y, transform_local_scale.z);
    }
}
