/*
 * Two helpers share the CameraLutLayerManager on GameUtil.ExplorationCamera.
 * CameraReflectionPivotPoint, at Awake, sets itself as _reflectionPivot on every LUT define with a
 * matching reflection layer, and does nothing for REFLECTION_NONE or when there is no camera.
 * ChangeCameraAngle overwrites the manager's _angle in each LateUpdate and rotates the listed
 * transforms about Z to match. When disabled, it restores the angle it read on enable.
 */
using UnityEngine;


public class CameraReflectionPivotPoint : MonoBehaviour {
  public ReflectionLayerType _layer;

  public void Awake() {
    if(_layer == ReflectionLayerType.REFLECTION_NONE || !GameUtil.ExplorationCamera) return;

    var lutManager = GameUtil.ExplorationCamera.GetComponent<CameraLutLayerManager>();
    if (lutManager != null) {
      var cameraLutDefines = lutManager._cameraLutDefines;
      var reflectionCameraLutDefines = cameraLutDefines.FindAll(p => p._reflectionLayerType == _layer);
      foreach(var define in reflectionCameraLutDefines) {
        define._reflectionPivot = this;
      }
    }
  }
}


public class ChangeCameraAngle : MonoBehaviour {

  public AnimationCurve _animationCurve;
  public Transform[] _applyRotationOn;

  public float _loopTime = 1;
  public float _angleChange = 15f;
  public bool _seekAngleChangeGoal;
  public float _angleChangeGoal;
  public float _seekRate;

  private CameraLutLayerManager _lutManager;
  private float _startAngle;

  public void OnEnable() {
    _lutManager = GameUtil.ExplorationCamera.GetComponent<CameraLutLayerManager>();
    _startAngle = _lutManager._angle;
  }

  public void OnDisable() {
    _lutManager._angle = _startAngle;
  }

  private void LateUpdate() {
    if(_seekAngleChangeGoal) {
      // Eases toward the goal by a deltaTime-scaled fraction each frame; for example, rate 3 at 60
      // fps closes 5% of the gap per frame.
      _angleChange = Mathf.Lerp(_angleChange, _angleChangeGoal, Time.deltaTime * _seekRate);
    }
    float currentAngle = _angleChange * _animationCurve.Evaluate(Time.time / _loopTime);
    _lutManager._angle = currentAngle;
    for(int i=0; i<_applyRotationOn.Length; i++) {
      _applyRotationOn[i].localRotation = Quaternion.AngleAxis(_lutManager._angle, Vector3.forward);
    }
  }
}
