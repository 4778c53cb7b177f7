/*
 * Pins a particle system to a fixed viewport position in front of the main camera. Every frame it
 * also rescales particle size and emitter radius from the tk2d camera's zoom factor.
 */
using UnityEngine;

public class FX_EvilParticles : MonoBehaviour
{
	[Tooltip("(0,0) is bottom left, (1,1) is top right")]
	public Vector2 _screenSpaceEmitterPosition;
	public Vector2 _additionalWorldUnitsOffset;
	Camera _cam;


	public ParticleSystem _particles;
	ParticleSystem.ShapeModule _shape;
	ParticleSystem.MainModule _main;
	tk2dCamera _tk2dcam;
	public AnimationCurve _zoomScaleCurve;
	public AnimationCurve _zoomSizeCurve;
	ParticleSystem.MinMaxCurve _initialStartSize;

	public bool _keepZPos;

	public void Awake()
    {
		_cam = GameUtil.mainCamera;
		_shape = _particles.shape;
		_main = _particles.main;
		_tk2dcam = GameUtil.mainCamera.GetComponent<tk2dCamera>();
		// Kept once so the per-frame zoom scaling starts from the authored sizes instead of
		// compounding.
		_initialStartSize = _particles.main.startSize;
	}

	float _left, _right, _bottom, _top;
	private void Update()
	{
		_left = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 0, GameUtil.mainCamera.nearClipPlane)).x;
		_right = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(1, 0, GameUtil.mainCamera.nearClipPlane)).x;
		_bottom = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 0, GameUtil.mainCamera.nearClipPlane)).y;
		_top = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 1, GameUtil.mainCamera.nearClipPlane)).y;
		// Viewport (0.5,0.5) places the emitter at screen centre on the near clip plane; the world
		// offset is added afterwards.
		var emitterPosition = _cam.ViewportToWorldPoint(new Vector3(_screenSpaceEmitterPosition.x, _screenSpaceEmitterPosition.y, GameUtil.mainCamera.nearClipPlane));

		emitterPosition.x += _additionalWorldUnitsOffset.x;
		emitterPosition.y += _additionalWorldUnitsOffset.y;
		
		if (_keepZPos)
		{
			emitterPosition.z = _particles.transform.position.z;
		}

		_particles.transform.position = emitterPosition;
		// The module structs write through to the particle system; with authored sizes 0.1 to 0.3
		// and a curve value of 2, particles start at 0.2 to 0.6.
		_main.startSize = new ParticleSystem.MinMaxCurve(_initialStartSize.constantMin * _zoomSizeCurve.Evaluate(_tk2dcam.ZoomFactor), _initialStartSize.constantMax * _zoomSizeCurve.Evaluate(_tk2dcam.ZoomFactor));
		_shape.radius = _zoomScaleCurve.Evaluate(_tk2dcam.ZoomFactor);
	}
}
