/*
 * Casts a 2D ray from this object's position along _direction for _raycastLength. On a hit it
 * activates _enabledWhenHit and deactivates _disabledWhenHit, and on a miss it does the reverse.
 * The cast can run on enable, every FixedUpdate and on disable, each chosen by its own flag. The
 * mask comes from the inspector or, when _useLayerMaskFromLayer is set, from _layerType.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleOnRaycast : MonoBehaviour
{
	public LayerMask												_layerMask;

	public LayerType												_layerType;

	[Tooltip("If true, will raycast to all layers currently colliding with the specified layer.")]
	public bool														_useLayerMaskFromLayer;

	public float													_raycastLength;

	public Vector2													_direction;

	public List<GameObject>											_enabledWhenHit;

	public List<GameObject>											_disabledWhenHit;

	public bool														_onEnable = true;
	public bool														_onFixedUpdate;
	public bool														_onDisable;

	// Performs raycast method to toggle objects
	private void RayCast()
	{
		// Default case uses the sepcified layer mask from the inspector
		LayerMask mask = _layerMask;

		// Use the specified layer mask
		if (_useLayerMaskFromLayer)
		{
			mask = GameUtil.GetLayerMaskFromLayer((int)_layerType);
		}

		// If we hit something, toggle objects
		RaycastHit2D hit = Physics2D.Raycast(transform.position, _direction, _raycastLength, mask);
		// RaycastHit2D converts to true only when a collider was hit.
		if (hit)
		{
			foreach(var enableObj in _enabledWhenHit)
			{
				enableObj.SetActive(true);
			}

			foreach (var disableObj in _disabledWhenHit)
			{
				disableObj.SetActive(false);
			}
		}
		else
		{
			foreach (var enableObj in _enabledWhenHit)
			{
				enableObj.SetActive(false);
			}

			foreach (var disableObj in _disabledWhenHit)
			{
				disableObj.SetActive(true);
			}
		}
	}

	private void OnEnable()
	{
		if (_onEnable)
		{
			RayCast();
		}
	}

	private void FixedUpdate()
	{
		if (_onFixedUpdate)
		{
			RayCast();
		}
	}

	private void OnDisable()
	{
		if (_onDisable)
		{
			RayCast();
		}
	}
}
