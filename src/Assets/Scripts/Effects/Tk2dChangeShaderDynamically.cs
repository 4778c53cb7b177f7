/*
 * Gives a tk2d sprite's material a chosen shader, caching one modified material per texture. Each
 * frame it passes the shader the reflection point's viewport height and a fixed noise multiplier
 * through a property block.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tk2dChangeShaderDynamically : MonoBehaviour {
	public tk2dSprite _sprite;
	public Shader _shader;
	public bool _manuallyDefineReflectionPoint = true;
	public Vector3 _reflectionPoint = Vector3.zero;
	public Transform _reflectionPointReference;

	/// <summary>
	/// Maps each texture to its material copy with the shader applied; the copies are destroyed in
	/// OnDestroy.
	/// </summary>
	private Dictionary<Texture, Material> _materialCache = new Dictionary<Texture, Material>();
	
	private Vector3 _reflectionPosition;
	private int _reflectionId;
	private int _noiseMultplierId;
	private tk2dCamera _camera;
	private MaterialPropertyBlock _propertyBlock;

	
	void Reset(){
		_sprite = GetComponentInChildren<tk2dSprite>();
	}
	
	void Awake() {
		_reflectionId = Shader.PropertyToID( "_ReflectionCenter" );
		_noiseMultplierId = Shader.PropertyToID( "_NoiseMultiplier" );
		
		if( _manuallyDefineReflectionPoint ) {
			// The reflection point is fixed here, so later moves of the reference transform have
			// no effect.
			_reflectionPosition = _reflectionPoint;
		} else {
			_reflectionPosition = _reflectionPointReference.position;
		}
	}
	
	void OnDestroy() {
		foreach(Material m in _materialCache.Values) {
			Destroy(m);
		}
		_materialCache.Clear();
	}
	
	void UpdateReferences(){
		_camera = GameUtil.ExplorationCamera;
		if( _propertyBlock == null ) {
			_propertyBlock = new MaterialPropertyBlock();
		}
	}

	void LateUpdate () {
		// For a new texture, reading material makes a copy, swaps its shader and caches it; a
		// known texture reuses its cached copy as the shared material.
		if( !_materialCache.ContainsKey( _sprite.CachedRenderer.sharedMaterial.mainTexture ) ) {
			_sprite.CachedRenderer.material.shader = _shader;
			_materialCache.Add( _sprite.CachedRenderer.sharedMaterial.mainTexture , _sprite.CachedRenderer.material );
		} else {
			_sprite.CachedRenderer.sharedMaterial = _materialCache[_sprite.CachedRenderer.sharedMaterial.mainTexture];
		}
		
		UpdateReferences();
		// Viewport y runs from 0 at the bottom of the screen camera to 1 at the top.
		float reflectionCenter = _camera.ScreenCamera.WorldToViewportPoint( _reflectionPosition ).y;
		float noiseMultiplier = 5;
		_sprite.GetComponent<Renderer>().GetPropertyBlock( _propertyBlock );
		_propertyBlock.SetFloat( _reflectionId , reflectionCenter );
		_propertyBlock.SetFloat( _noiseMultplierId , noiseMultiplier );
		_sprite.GetComponent<Renderer>().SetPropertyBlock( _propertyBlock );
	}
}
