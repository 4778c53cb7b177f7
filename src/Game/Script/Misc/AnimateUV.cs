/*
 * Scrolls a material's texture offset each frame at a rate that ChangeAnimationRateModifier can
 * scale. With camera following, tiling is divided by the tk2d camera zoom and the offset shifts
 * with zoom and camera movement. With scale tiling, tiling is also multiplied by the object's
 * world scale.
 */
using UnityEngine;

public class AnimateUV : MonoBehaviour
{
    public string _textureName = "_MainTex";
    public Vector2 _tiling = new Vector2(1, 1);
    public Vector2 _uvAnimationRate = new Vector2(1, 0);
    Vector2 _uvOffset = Vector2.zero;
    public bool _followCamera;
    public bool _tileWithScale;
    
    float _animationRateModifier = 1;
    Vector3 _previousCameraPosition;
    void Start()
    {
        GetComponent<Renderer>().material.SetTextureScale(_textureName, _tiling);
        _previousCameraPosition = GameUtil.mainCamera.transform.position;
    }
    void OnDestroy() {
        if (GetComponent<Renderer>() != null) {
            DestroyImmediate(GetComponent<Renderer>().material);
        }
    }
    void LateUpdate()
    {
        // Wrapping into 0..1 keeps the accumulated offset from growing without bound.
        _uvOffset = new Vector2(Mathf.Repeat(_uvOffset.x, 1), Mathf.Repeat(_uvOffset.y, 1));

        Vector2 t = _tiling;
        if (_followCamera) {       
            var cam = GameUtil.mainCamera.transform.GetComponent<tk2dCamera>();     
            float zoom = cam.ZoomFactor;
            Vector2 originalScaling = GetComponent<Renderer>().material.GetTextureScale(_textureName);            
            Vector2 currentScaling = _tiling / zoom;
            Vector2 scaling = currentScaling - originalScaling;
            t = currentScaling;

            Vector2 scaleOffset = Vector2.one;
            scaleOffset.Scale(scaling);
            // Subtracting half the tiling change makes zoom scale about the texture center rather
            // than its corner: tiling going from 1 to 2 shifts the offset by -0.5.
            _uvOffset -= scaleOffset / 2f;

            // World movement becomes pixels via pixels per meter, then a fraction of native
            // resolution times tiling, then is scaled by zoom.
            Vector2 cameraMoveOffset = ((Vector2)(cam.transform.position - _previousCameraPosition)) * cam.CameraSettings.orthographicPixelsPerMeter;
            cameraMoveOffset.Scale(new Vector2(currentScaling.x / cam.nativeResolutionWidth, currentScaling.y / cam.nativeResolutionHeight));
            _uvOffset += cameraMoveOffset * cam.ZoomFactor;
            _previousCameraPosition = GameUtil.mainCamera.transform.position;
        }

        if (_followCamera || _tileWithScale) {
            if (_tileWithScale) {
                t.Scale(new Vector2(transform.lossyScale.x, transform.lossyScale.y));
            }

            GetComponent<Renderer>().material.SetTextureScale(_textureName, t);
        }

        _uvOffset += _uvAnimationRate * _animationRateModifier * Time.deltaTime;
        if (GetComponent<Renderer>().enabled) {
            GetComponent<Renderer>().material.SetTextureOffset(_textureName, _uvOffset);
        }

    }



    public void ChangeAnimationRateModifier(float modifier) {
        _animationRateModifier = modifier;
    }
}
