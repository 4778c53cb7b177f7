/*
 * Scrolls and scales a tiling sprite material so it follows a pivot's world position and the
 * camera zoom, and runs in the editor as well as at play time. Awake caches the shader property
 * IDs. LateUpdate refreshes references each frame, then writes offset and scale through a
 * MaterialPropertyBlock on the renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TileableMovingTexture : MonoBehaviour
{
	[Range(0f, 1f)]
	[Tooltip("Define how much game zoom will have an effect")]
	public float _zoomFactor = 1f;

	public float _scaleMultiplier = 1f;

	public SpriteRenderer _renderer;

	public ReflectionLayerType _layer;

	public bool _lockedZoom;

	public float _lockedZoomValue;

	private int _offsetXId;

	private int _offsetYId;

	private int _scaleId;

	private tk2dCamera _camera;

	private CameraReflectionPivotPoint _pivot;

	private MaterialPropertyBlock _propertyBlock;

	private void Reset()
	{
		_renderer = GetComponent<SpriteRenderer>();
	}

	private void Awake()
	{
		_offsetXId = Shader.PropertyToID("_OffsetX");
		_offsetYId = Shader.PropertyToID("_OffsetY");
		_scaleId = Shader.PropertyToID("_Scale");
	}

	/// <summary>
	/// Runs every LateUpdate so that references missing in edit mode are filled in. The pivot
	/// lookup happens only while a reflection layer is chosen and no pivot is set yet.
	/// </summary>
	private void UpdateReferences()
	{
		_camera = GameUtil.ExplorationCamera;
		if (_propertyBlock == null)
		{
			_propertyBlock = new MaterialPropertyBlock();
		}
		if (_renderer == null)
		{
			_renderer = GetComponent<SpriteRenderer>();
		}
		if (_layer == ReflectionLayerType.REFLECTION_NONE || !(_pivot == null))
		{
			return;
		}
		CameraLutLayerManager lutLayerManager = GameUtil.ExplorationCamera.GetComponent<CameraLutLayerManager>();
		// When several defines match the layer, the last one found becomes the pivot.
		foreach (CameraLutLayerManager.CameraLutDefine item in lutLayerManager._cameraLutDefines.FindAll((CameraLutLayerManager.CameraLutDefine p) => p._reflectionLayerType == _layer))
		{
			_pivot = item._reflectionPivot;
		}
	}

	private void LateUpdate()
	{
		UpdateReferences();
		// Without a pivot, the object's own position drives the scroll.
		Vector2 pivotPosition = ((_pivot != null) ? _pivot.transform.position : base.transform.position);
		float zoom = (_lockedZoom ? _lockedZoomValue : _camera.ZoomFactor);
		// The current block is read first so other properties already on the renderer are kept.
		_renderer.GetPropertyBlock(_propertyBlock);
		// The offset runs against the pivot's movement: pivot x 10 with zoom 2 gives an offset of
		// -1.
		_propertyBlock.SetFloat(_offsetXId, -pivotPosition.x * zoom * 0.05f);
		// The vertical offset is also multiplied by the screen aspect ratio.
		_propertyBlock.SetFloat(_offsetYId, -pivotPosition.y * zoom * 0.05f * _camera.ScreenCamera.aspect);
		// _zoomFactor blends between no zoom effect and full zoom: at 0 the scale is just
		// _scaleMultiplier, and at 1 it is zoom times _scaleMultiplier.
		_propertyBlock.SetFloat(_scaleId, Mathf.Lerp(1f, zoom, _zoomFactor) * _scaleMultiplier);
		_renderer.SetPropertyBlock(_propertyBlock);
	}
}
