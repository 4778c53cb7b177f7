/*
 * Base for particle effects tied to the main camera. It caches the camera in Awake and calls the
 * subclass's UpdateLogic once per frame, after reading the viewport edges in world space.
 */
using UnityEngine;

public abstract class FX_ScreenSpaceParticles : MonoBehaviour
{
	[System.NonSerialized]
	public Camera _cam;
	public ParticleSystem _particles;

	public abstract void UpdateLogic();
	/// <summary>
	/// Overrides should call base.Awake so that _cam gets set.
	/// </summary>
	public virtual void Awake()
	{
		_cam = GameUtil.mainCamera;
	}

	float _left, _right, _bottom, _top;
	private void Update()
	{
		_left = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 0, GameUtil.mainCamera.nearClipPlane)).x;
		_right = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(1, 0, GameUtil.mainCamera.nearClipPlane)).x;
		_bottom = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 0, GameUtil.mainCamera.nearClipPlane)).y;
		_top = GameUtil.mainCamera.ViewportToWorldPoint(new Vector3(0, 1, GameUtil.mainCamera.nearClipPlane)).y;

		UpdateLogic();
	}
}
