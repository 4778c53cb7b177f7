/*
 * Composites the camera image from stacked depth layers, each a CameraLutDefine with its own Z
 * band, colour LUTs, lights and water reflection. Awake empties the source camera's culling mask
 * in play mode, so OnRenderImage does the drawing: it walks the sorted layers from highest
 * _startingZ down, clips _lutCamera to each band with a parallax-scaled projection, optionally
 * draws lights into a half-size texture, renders, and blits into the destination through LUT and
 * reflection materials. Before the first layer that needs it, RenderInside draws the inside and
 * pseudo-inside composites. Global shader keywords, _useMainLuts and the _lutGenerator's cached
 * conversion are state shared across these passes, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

public partial class CameraLutLayerManager : MonoBehaviour {
	/// <summary>
	/// Zoom at which parallax has no effect; the per-layer zoom factor pulls the current zoom
	/// toward this value by (1 - _parallaxScale).
	/// </summary>
	public float _referenceScale = 0.19f;
	public Texture2D _defaultLut;
	public Camera _lutCamera;
	public Camera _lightCamera;

	public List<CameraLutDefine> _cameraLutDefines;
	/// <summary>
	/// Released in OnDestroy and read by SaveLayersToDisk; nothing shown here fills it.
	/// </summary>
	public List<RenderTexture> _layerTextures = new List<RenderTexture>(); // Debug

	public Material _blitMaterial;
	public Material _altBlitMaterial;
	public Material _reflectionOnlyBlitMaterial;
	public Material _compensatedPseudoInsideMaterial;
	public Material _blitPseudoInsideLightMaterial;
	public Material _sunOcclusionBlitMaterial;
	public Material _volumeOccludeBlitMaterial;
	public Material _betweenPassClear;
	public Material _editorClear;
	public Material _debugLightMaterial;
	public WaterShaderDataManager _waterShaderDataManager;

	public Material _clearAlphaOnly;
	public Material _blitColorOnlyMaterial;
	
	public SpriteRenderManagerSettings spriteRenderManagerSettings;

	// Light Intensity

	public float _lightIntensity = 1f; // Multiplier for lights (Because Unity's alpha hates me)
	/// <summary>
	/// Update eases _lightIntensityFinal toward this goal while the flag is set, otherwise toward
	/// _lightIntensity.
	/// </summary>
	private float _lightIntensityOverrideGoal = 1f;
	public float _lightIntensityFinal;
	private bool _lightIntensityOverrideFlag;

	public RenderTexture _insideTexture;
	public RenderTexture _behindBoatTexture;
	public RenderTexture _insideShadowTexture;
	public RenderTexture _pseudoInsideTexture;
	public RenderTexture _sunOccluderTexture;
	public RenderTexture _volumeLightTexture;
	public bool _showCompositeLayers;

	public float _angle;
	public Vector2 _offset;

	[HideInInspector]
	public int _cullingMask;

	[HideInInspector]
	public LutGenerator _lutGenerator = new LutGenerator();

	private List<AddPostProcessLut> _extraLuts = new List<AddPostProcessLut>();
	[HideInInspector]
	public bool _useMainLuts = true;

	private int _nbCachedLUTs { get { return _lutGenerator.lutCacheSize; } }
	private float _downsize = 1f;
	/// <summary>
	/// Input to every layer's curve; the result becomes the generator intensity for that layer.
	/// </summary>
	[Range(0.00001f, 1f)]
	public float _lerpValue;

	[HideInInspector]
	public Camera _srcCamera;
	public int _reflectionPositionId;
	public int _noiseOffsetXId;
	public int _noiseOffsetYId;
	public int _cuttingreflectionId;
	public int _reflectionOnlyId;
	public int _noiseFactorId;

	[Range(0f, 1f)]
	public float _reflectionHeight = 0.5f;
	public float _reflectionDistortion = 0.5f;
	public float _reflectionFront = -20;

	public ActionDelegate<Action> BeforeRender = new ActionDelegate<Action>();
	public ActionDelegate<Action> AfterInsideRender = new ActionDelegate<Action>();
	public ActionDelegate<Action> LutLayersChanged = new ActionDelegate<Action>();

	public Vector2 _sunScreenSpacePos;
	public Transform _sunPosition;

	public List<Renderer> _extraInvisibleSunOccluders;
	private CommandBuffer _commandBuffer;

	[SerializeField]
	public int _debugRenderCount;
	private FrameTiming[] _frameTiming = new FrameTiming[5];
	private double _lastTime;

	/// <summary>
	/// Must run before any render, since OnRenderImage relies on the shader property IDs, the
	/// copied alt material and the occluder list set up here.
	/// </summary>
	void Awake () {
		GameUtil.LutManager = this;
		GameUtil.WaterShaderDataManager = _waterShaderDataManager;
		_srcCamera = GetComponent<Camera>();
		// Keep the original mask: _lutCamera uses it per layer, while the source camera itself is
		// emptied below.
		_cullingMask = _srcCamera.cullingMask;


		// In play mode the source camera draws nothing on its own; all visible content comes from
		// the layer passes in OnRenderImage.
		if (Application.isPlaying) {
			_srcCamera.cullingMask = 0;
		}

		// An event mask of 0 stops Unity sending mouse events through these cameras.
		_lutCamera.eventMask = 0;
		_lightCamera.eventMask = 0;
		_srcCamera.eventMask = 0;
		_srcCamera.overrideSceneCullingMask = 0;
		_srcCamera.clearFlags = CameraClearFlags.Nothing;

		_lutCamera.opaqueSortMode = _srcCamera.opaqueSortMode = _lightCamera.opaqueSortMode = OpaqueSortMode.NoDistanceSort;

		_reflectionPositionId = Shader.PropertyToID("_ReflectionCenter");
		_noiseOffsetXId = Shader.PropertyToID("_NoiseOffsetX");
		_noiseOffsetYId = Shader.PropertyToID("_NoiseOffsetY");
		_cuttingreflectionId = Shader.PropertyToID("_CuttingReflection");
		_reflectionOnlyId = Shader.PropertyToID("_ReflectionOnly");
		_noiseFactorId = Shader.PropertyToID("_NoiseFactor");
		// Default light-object blend values; CalculateLightInformation switches them for its pass
		// and then restores these same four.
		Shader.SetGlobalInt("_LightObjectBlend1", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
		Shader.SetGlobalInt("_LightObjectBlend2", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
		Shader.SetGlobalInt("_LightObjectBlend3", (int)UnityEngine.Rendering.BlendMode.One);
		Shader.SetGlobalInt("_LightObjectBlend4", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);

		// In play mode a copy is used, so the per-layer SetFloat and keyword calls never change
		// the shared material asset.
		if (Application.isPlaying)
			_altBlitMaterial = new Material(_altBlitMaterial);
		_extraInvisibleSunOccluders = new List<Renderer>();
		
		_commandBuffer = new CommandBuffer();

		gameObject.AddComponent<CameraLutLayerManagerRenderer>();
	}

	public void StartOverrideLightIntensity(float overrideAmount) {
		_lightIntensityOverrideGoal = overrideAmount;
		_lightIntensityOverrideFlag = true;
	}

	public void StopOverrideLightIntensity() {
		_lightIntensityOverrideFlag = false;
	}

	/// <summary>
	/// Passes both water colours through the index-th active extra LUT while keeping their alpha;
	/// returns without changes when that slot has no LUT.
	/// </summary>
	public void UpdateWaterColor(int index) {
		AddPostProcessLut activeExtraLut = GetActiveExtraLut(index);
		if (activeExtraLut == null)
			return;

		var backWaterColorNew = _waterShaderDataManager._backWaterColor;
		var frontWaterColorNew = _waterShaderDataManager._frontWaterColor;

		backWaterColorNew = activeExtraLut.ConvertColor(backWaterColorNew);
		frontWaterColorNew = activeExtraLut.ConvertColor(frontWaterColorNew);
		backWaterColorNew.a = _waterShaderDataManager._backWaterColor.a;
		frontWaterColorNew.a = _waterShaderDataManager._frontWaterColor.a;

		// The converted colours replace the stored ones, so the next call starts from the
		// converted values.
		_waterShaderDataManager._backWaterColor = backWaterColorNew;
		_waterShaderDataManager._frontWaterColor = frontWaterColorNew;
	}

	void Update() {
		// The blend factor is deltaTime * 5; at 60 fps each frame closes about 8% of the remaining
		// gap to the target.
		_lightIntensityFinal = Mathf.Lerp(_lightIntensityFinal, _lightIntensityOverrideFlag ? _lightIntensityOverrideGoal : _lightIntensity, Time.deltaTime * 5);
	}

	/// <summary>
	/// Create or update a rendertexture
	/// </summary>
	/// <remarks>If the provided rendertexture is not the same as the provided width and/or height it will create a
	/// new rendertexture, otherwise the same instance is returned.</remarks>
	/// <param name="name">The name of the rendertexture</param>
	/// <param name="target">Reuse this instance (May be null)</param>
	/// <param name="width">Width of the texture</param>
	/// <param name="height">Height of the texture</param>
	/// <returns>New created rendertexture or same reused instance</returns>
	public RenderTexture CreateOrUpdateRenderTexture(string name, RenderTexture target, int width, int height, int depth, RenderTextureFormat format, bool useMipMaps = false) {
		// Create a new rendertexture if the old one is not the correct size
		if (target == null || target.width != width || target.height != height) {
			// Free the old if exists
			if (target != null) {
				// Only a size change causes reallocation; a different depth, format or mip setting
				// on an existing texture of the right size is kept as is.
				target.Release();
			}
			// Allocate a new texture
			target = new RenderTexture(width, height, depth, format);
			target.useDynamicScale = true;

			if(useMipMaps) {
				target.useMipMap = true;
			}

			target.Create();
		}

		// The name is set on every call, including when the existing texture is reused.
		target.name = name;
		return target;
	}

	/// <summary>
	/// Releases the persistent textures; the temporary ones are released in the finally block of
	/// OnRenderImage every frame.
	/// </summary>
	void OnDestroy() {
		if (_insideTexture != null) {
			_insideTexture.Release();
		}

		if (_behindBoatTexture != null) {
			_behindBoatTexture.Release();
		}

		if (_insideShadowTexture != null) {
			_insideShadowTexture.Release();
		}

		if (_pseudoInsideTexture != null) {
			_pseudoInsideTexture.Release();
		}

		if (_volumeLightTexture != null) {
			_volumeLightTexture.Release();
		}

		if (_sunOccluderTexture != null) {
			_sunOccluderTexture.Release();
		}

		foreach (RenderTexture layers in _layerTextures) {
			if (layers != null) {
				layers.Release();
			}
		}

		_lutGenerator.ClearLutCache();
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		// Subscribers run first, so changes they make apply to this frame.
		ActionDelegateOverride.Invoke(BeforeRender);
		// Slots 0 to 2 match the three extra-LUT slots EnableLuts fills.
		UpdateWaterColor(0);
		UpdateWaterColor(1);
		UpdateWaterColor(2);

		// Counts the camera renders made this frame, in this method, RenderInside and
		// CalculateLightInformation.
		_debugRenderCount = 0;

		tk2dCamera tk2dCam = _srcCamera.GetComponent<tk2dCamera>();
		float currentZoom = tk2dCam.ZoomFactor;

		int width = source.width;
		int height = source.height;
		// Both working textures match the source size; lightTexture is half size in each
		// dimension, e.g. 1920x1080 gives 960x540.
		var workingTexture = RenderTexture.GetTemporary(width, height, 24);
		var workingTexture2 = RenderTexture.GetTemporary(width, height, 24);
		var lightTexture = RenderTexture.GetTemporary(width / 2, height / 2, 24);
		
		// Inside + Inside Shadow is a composite of all UnderwaterBoat's combined. {Composite}
		// Layers Prior to this are composites of all layers prior.
		_insideTexture = CreateOrUpdateRenderTexture("Inside Texture", _insideTexture, width, height, 24, RenderTextureFormat.Default);
		// The persistent composites are reallocated only when the screen size changes.
		_behindBoatTexture = CreateOrUpdateRenderTexture("Behind Boat Texture", _behindBoatTexture, width, height, 24, RenderTextureFormat.Default);
		_insideShadowTexture = CreateOrUpdateRenderTexture("Inside Shadow Texture", _insideShadowTexture, width, height, 24, RenderTextureFormat.Default, true);
		_pseudoInsideTexture = CreateOrUpdateRenderTexture("Psuedo Inside Texture", _pseudoInsideTexture, width, height, 24, RenderTextureFormat.Default);
		// Volume light and sun occluder textures are half size; the volume texture has no depth
		// buffer.
		_volumeLightTexture = CreateOrUpdateRenderTexture("Volume Light Texture", _volumeLightTexture, width/2, height/2, 0, RenderTextureFormat.Default);
		_sunOccluderTexture = CreateOrUpdateRenderTexture("Sun Occluder Texture", _sunOccluderTexture, width/2, height/2, 24, RenderTextureFormat.Default);

		// Bound globally so every material used in the passes below can sample them.
		Shader.SetGlobalTexture("_LightTex", lightTexture);
		Shader.SetGlobalTexture("_InsideTex", _insideTexture);
		Shader.SetGlobalTexture("_PseudoInsideTex", _pseudoInsideTexture);
		Shader.SetGlobalTexture("_BehindBoatTex", _behindBoatTexture);
		Shader.SetGlobalTexture("_InsideShadowTex", _insideShadowTexture);
		Shader.SetGlobalTexture("_VolumeLightTex" , _volumeLightTexture);
		Shader.SetGlobalTexture("_VolumeLightOccluderTex", _sunOccluderTexture);

		_lightCamera.clearFlags = CameraClearFlags.SolidColor;
		_lightCamera.backgroundColor = Color.black;
		// Adds the bit for layer 18 to the LUT camera's mask by integer addition, which sets it
		// only if it is not already set.
		_lightCamera.cullingMask = _lutCamera.cullingMask + (1 << 18);
		_lightCamera.targetTexture = lightTexture;

		// Hack to stop useless Canvas processing that kills performances by a lot
		// This prevent Unity from making GC allocations each frame and clearing them after each render.
		// Doing so reduce spiked and performances issues when having a lot of Canvas.
		FieldInfo canvasListActionRegistry = typeof(Canvas).GetField("willRenderCanvases", BindingFlags.NonPublic | BindingFlags.Static);
		// The static delegate is held here and set back in the finally block, so canvases run
		// again after this render.
		object invokeAction = canvasListActionRegistry.GetValue(null);
		canvasListActionRegistry.SetValue(null, null);
		// Restored to true in the finally block.
		GUI.enabled = false;
		
		// Every layer starts with these keywords off and turns on only the ones it needs.
		Shader.DisableKeyword("ENABLE_INLINE_LUTS");
		Shader.DisableKeyword("PSEUDOINSIDE_LUT_ENABLED");
		Shader.DisableKeyword("EXTRA_LUT_ENABLED_1");
		Shader.DisableKeyword("EXTRA_LUT_ENABLED_2");
		Shader.DisableKeyword("EXTRA_LUT_ENABLED_3");
		Shader.DisableKeyword("DISABLE_LUTS");
		Shader.DisableKeyword("DISABLE_LIGHTS");
		
		// Gives the compensated material, as slot 0, the first active extra LUT among the first
		// three that has _ignorePseudoInside set.
		if (_compensatedPseudoInsideMaterial) {
			_compensatedPseudoInsideMaterial.DisableKeyword("EXTRA_LUT_ENABLED_0");
			_compensatedPseudoInsideMaterial.DisableKeyword("EXTRA_LUT_USE_LIGHT_0");
			for (int i = 0; i < 3; i++) {
				AddPostProcessLut activeExtraLut = GetActiveExtraLut(i);
				if (activeExtraLut && activeExtraLut._ignorePseudoInside) {
					activeExtraLut.SetupExtraLut(_compensatedPseudoInsideMaterial, 0);
					break;
				}
			}
		}

		try {
			// _firstLayer becomes true once any layer renders; _firstWater marks the first
			// reflecting layer; _firstInside lets the inside pass run only once per frame.
			bool _firstLayer = false;
			bool _firstWater = true;
			bool _firstInside = true;

			float highestWorldPosYFound = 0.0f;
			// Takes the highest pivot viewport Y over all layers, including disabled ones; a layer
			// without a pivot uses the world origin, and values below 0 leave the result at 0.
			for (int j = _cameraLutDefines.Count - 1; j >= 0; j--) {
				CameraLutDefine cameraLutDefineHighestFind = _cameraLutDefines[j];
				Vector2 pivotPointInWorldSpaceHighestFind = (cameraLutDefineHighestFind._reflectionPivot != null) ? (Vector2)cameraLutDefineHighestFind._reflectionPivot.transform.position : Vector2.zero;
				Vector2 pivotPointInViewportSpaceHighestFind = tk2dCam.ScreenCamera.WorldToViewportPoint(pivotPointInWorldSpaceHighestFind);
				if (pivotPointInViewportSpaceHighestFind.y > highestWorldPosYFound) {
					highestWorldPosYFound = pivotPointInViewportSpaceHighestFind.y;
				}
			}

			Shader.SetGlobalFloat("_HighestReflectionPoint", highestWorldPosYFound);

			// Clears the sun occluder and volume light textures, restoring the previously active
			// target each time.
			RenderTexture temp = RenderTexture.active;
			RenderTexture.active = _sunOccluderTexture;
			GL.Clear(true, true, Color.clear);
			RenderTexture.active = temp;

			RenderTexture temp2 = RenderTexture.active;
			RenderTexture.active = _volumeLightTexture;
			GL.Clear(true, true, Color.clear);
			RenderTexture.active = temp2;

			// Walks from the highest _startingZ down, so nearer layers are blitted over farther
			// ones.
			for (int i = _cameraLutDefines.Count - 1; i >= 0; i--) {
				CameraLutDefine cameraLutDefine = _cameraLutDefines[i];

				// Of several consecutive layers sharing one _startingZ, only the one with the
				// highest index is drawn.
				if (i == _cameraLutDefines.Count - 1 || _cameraLutDefines[i + 1]._startingZ != cameraLutDefine._startingZ) {

				if (cameraLutDefine._debugDisable || ((cameraLutDefine._disableOnLowGraphics && GameUtil.GraphicsQualitySetting == GraphicsQuality.LOW))) {
					continue;
				}

				// Before the first layer that needs inside, the layers drawn so far are copied to
				// _behindBoatTexture and the inside composites are built with a full-screen
				// projection.
				if (_firstInside && cameraLutDefine._needInside) {
					_lutCamera.rect = _lutCamera.rect = new Rect(0, 0, 1f, 1f);
					_lutCamera.projectionMatrix = _srcCamera.projectionMatrix;
					Shader.SetGlobalFloat("_ReflectionPoint", 0f);

					Graphics.Blit(destination, _behindBoatTexture);

					if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_INSIDE)) {
						RenderInside(tk2dCam, currentZoom, lightTexture, workingTexture2, _insideTexture, _pseudoInsideTexture);
					}

					ActionDelegateOverride.Invoke(AfterInsideRender);

					_firstInside = false;
				}

				Vector2 pivotPointInWorldSpace = cameraLutDefine._reflectionPivot != null ? (Vector2)cameraLutDefine._reflectionPivot.transform.position : Vector2.zero;
				Vector2 pivotPointInViewportSpace = tk2dCam.ScreenCamera.WorldToViewportPoint(pivotPointInWorldSpace);

				// A cutting reflection without a waterline uses a fixed 0.005 buffer; e.g. pivot
				// at viewport Y 0.4 with buffer 0.01 gives a waterline at 0.39.
				float reflectionBuffer = cameraLutDefine._cuttingReflection && !cameraLutDefine._drawWaterline ? 0.005f : cameraLutDefine._reflectionBuffer;
				float viewportWaterY = Mathf.Clamp01(pivotPointInViewportSpace.y - reflectionBuffer);


				// Clipping applies only with a pivot, clipping enabled and the pivot above the
				// bottom of the screen; otherwise the full viewport is used.
				if (!cameraLutDefine._disableViewportClipping && cameraLutDefine._reflectionPivot != null && pivotPointInViewportSpace.y > 0) {
					// A waterline at or above the top leaves no area to draw, so the layer is
					// skipped, along with its between-pass clear.
					if (viewportWaterY >= 1.0f) { // Skip if I'm full complete under the screen
						_lutCamera.rect = _lutCamera.rect = new Rect(0, 0, 1f, 1f);
						_lutCamera.projectionMatrix = _srcCamera.projectionMatrix;
						Shader.SetGlobalFloat("_ReflectionPoint", 0f);
						continue;
					} else {
						// With waterline 0.39 the camera draws only the strip from 0.39 up, of
						// height 0.61, with a projection tk2dCam builds for that bottom.
						_lutCamera.rect = new Rect(0, viewportWaterY, 1f, 1f - viewportWaterY);
						_lutCamera.projectionMatrix = tk2dCam.ModifyBottom(viewportWaterY);

						Shader.SetGlobalFloat("_ReflectionPoint", viewportWaterY);

					}
				} else {
					_lutCamera.rect = _lutCamera.rect = new Rect(0, 0, 1, 1f);
					_lutCamera.projectionMatrix = _srcCamera.projectionMatrix;
					Shader.SetGlobalFloat("_ReflectionPoint", 0f);
				}

				// Only the first reflecting layer sets the water shader data: back is the pivot's
				// viewport Y, front is the viewport Y of world height _reflectionFront.
				if (cameraLutDefine._canReflect && _firstWater) {

					_waterShaderDataManager._reflectionBack = pivotPointInViewportSpace.y;
					_waterShaderDataManager._reflectionFront = _lutCamera.WorldToViewportPoint(new Vector3(0, _reflectionFront, 0)).y;
					_waterShaderDataManager.UpdateShaderData();
				}

				// Example: reference 0.19, zoom 0.38, parallax 0.5 gives (0.19 + 0.19 * 0.5) /
				// 0.38 = 0.75; parallax 1 always gives 1.
				float zoomFactor = (_referenceScale + (currentZoom - _referenceScale) * cameraLutDefine._parallaxScale) / currentZoom;
				// The source projection is zoomed only long enough to compute diff below, then
				// restored.
				Matrix4x4 oldProjectionMatrix = _srcCamera.projectionMatrix;

				// Each branch above has just reset the LUT projection, so the zoom is applied to a
				// fresh matrix and does not accumulate across layers.
				CopyCameraProjectionWithZoom(_lutCamera, _lutCamera, zoomFactor);
				CopyCameraProjectionWithZoom(_srcCamera, _srcCamera, zoomFactor);

				
				// Maps the sun's viewport Y into the band above the waterline: with waterline 0.4
				// and sun at 0.5, the result is 0.4 + 0.6 * 0.5 = 0.7.
				if (cameraLutDefine._specialVolumeLightCast && _sunPosition != null) {
					_sunScreenSpacePos = _lutCamera.WorldToViewportPoint(_sunPosition.position);
					float clampedWaterLevel = Mathf.Clamp01(viewportWaterY);
					_sunScreenSpacePos.y = (clampedWaterLevel) + ((1f - clampedWaterLevel) * _sunScreenSpacePos.y);
					Shader.SetGlobalVector("_SunViewportSpacePosition", _sunScreenSpacePos);
				}

				// Set camera values
				_lutCamera.clearFlags = i == _cameraLutDefines.Count - 1 ? CameraClearFlags.SolidColor : CameraClearFlags.Nothing;
				// Only the layer at the last index clears; the others render over what the
				// between-pass blit at the end of the loop leaves in workingTexture.
				_lutCamera.backgroundColor = Color.black;
				_lutCamera.cullingMask = _cullingMask;
				_lutCamera.targetTexture = workingTexture;

				// Calculate the world height
				float diff = pivotPointInWorldSpace.y - _srcCamera.ViewportToWorldPoint(pivotPointInViewportSpace).y;

				// Reset camera settings
				_srcCamera.projectionMatrix = oldProjectionMatrix;

				// Rendering
				_firstLayer = true;

				// If lut is null we assign a default one
				if (cameraLutDefine.lut1 == null)
					cameraLutDefine.lut1 = _defaultLut;
				// Assigned here after the hash check above, so a missing LUT becomes the default
				// only from this point.
				if (cameraLutDefine.lut2 == null)
					cameraLutDefine.lut2 = _defaultLut;

				// We assign the world position and scale of the lut camera to the source camera

				_lutCamera.nearClipPlane = _lightCamera.nearClipPlane = cameraLutDefine._startingZ;
				// The band ends 0.0001 before the next layer's start; the last layer gets 1000
				// units past its own start.
				_lutCamera.farClipPlane = _lightCamera.farClipPlane = (i < _cameraLutDefines.Count - 1) ? (_cameraLutDefines[i + 1]._startingZ - 0.0001f) : (_lutCamera.nearClipPlane + 1000f);

				// The LUT camera is raised by diff; moving layers also take the shared _offset and
				// rotate by _angle around Z.
				_lutCamera.transform.localPosition = (cameraLutDefine._isMoving ? (Vector3)_offset : Vector3.zero) + (Vector3.up * diff);
				_lutCamera.transform.localRotation = (cameraLutDefine._isMoving ? Quaternion.AngleAxis(_angle, Vector3.forward) : Quaternion.identity);
				_lutCamera.transform.localRotation = _lutCamera.transform.localRotation;

				// Lights stay off unless this layer has lights and the light flag allows them.
				Shader.EnableKeyword("DISABLE_LIGHTS");

				// LUT_NONE clears the extra LUTs from both blit materials and the main LUT;
				// otherwise EnableLuts sets _useMainLuts back to true.
				if (cameraLutDefine._lutLayerType == LutLayerType.LUT_NONE) {
					DisableLuts(true);
				} else {
					EnableLuts(false);

					// The curve is evaluated at the shared _lerpValue, so all layers move together
					// as it changes.
					_lutGenerator.intensity = cameraLutDefine.curve.Evaluate(_lerpValue);

					// Skips the main LUT for a layer without lights when each texture is the
					// default or weighted out, lut1 at intensity 1 and lut2 at intensity 0; e.g.
					// both defaults always skip it.
					if (!cameraLutDefine._hasLights && (cameraLutDefine.lut1 == _defaultLut || _lutGenerator.intensity == 1f) && (cameraLutDefine.lut2 == _defaultLut || _lutGenerator.intensity == 0f)) {
						_useMainLuts = false;
					} else {
						// The conversion is cached on the hashes of the last pair converted, so
						// consecutive layers sharing a pair reuse it.
						if (_lutGenerator._basedOnHash1 != cameraLutDefine.lut1Hash || _lutGenerator._basedOnHash2 != cameraLutDefine.lut2Hash) {
							_lutGenerator.Convert(cameraLutDefine.lut1, cameraLutDefine.lut2, true);
						}

						// Draws the light texture from the LUT camera's current position and
						// projection before the layer render that samples it.
						if (cameraLutDefine._hasLights && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LIGHT)) {
							Shader.DisableKeyword("DISABLE_LIGHTS");
							CalculateLightInformation(cameraLutDefine, lightTexture);
						}
					}
				}

				_debugRenderCount++;
				_lutCamera.Render();

				// Set after the render and before the blits, so it affects the blit materials.
				if (!_useMainLuts || GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LUTS)) {
					Shader.EnableKeyword("DISABLE_LUTS");
				} else {
					Shader.DisableKeyword("DISABLE_LUTS");
				}

				// Reflecting layers go through the alt material; REFLECTIONONLY takes precedence
				// over INVISIBLEREFLECTION.
				if (cameraLutDefine._canReflect) {
					Shader.DisableKeyword("REFLECTIONONLY");
					Shader.DisableKeyword("INVISIBLEREFLECTION");
					Shader.DisableKeyword("WATERLINE");
					Shader.DisableKeyword("DISABLE_REFLECTION");

					Material blitMaterial = _altBlitMaterial;
					if (cameraLutDefine._reflectionOnly)
						Shader.EnableKeyword("REFLECTIONONLY");
					else if (cameraLutDefine._invisibleReflection)
						Shader.EnableKeyword("INVISIBLEREFLECTION");
					
					if (cameraLutDefine._drawWaterline && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_REFLECTION_WATERLINE)) {
						Shader.EnableKeyword("WATERLINE");
					}

					if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_REFLECTION)) {
						Shader.EnableKeyword("DISABLE_REFLECTION");
					}

					// The first reflecting layer draws at full base alpha; later ones draw at 0.
					blitMaterial.SetFloat("_BaseAlpha", _firstWater ? 1f : 0f);

					// Noise offsets follow the LUT camera relative to the pivot, scaled by zoom;
					// the Y offset is also scaled by the aspect ratio.
					blitMaterial.SetFloat(_noiseOffsetXId, (_lutCamera.transform.position.x - pivotPointInWorldSpace.x * 0.5f) * tk2dCam.ZoomFactor * 0.0525f);
					blitMaterial.SetFloat(_noiseOffsetYId, (_lutCamera.transform.position.y - pivotPointInWorldSpace.y) * tk2dCam.ZoomFactor * 0.0525f * _srcCamera.aspect);
					
					blitMaterial.SetFloat(_reflectionPositionId, pivotPointInViewportSpace.y);
					// The value is inverted: 0 when cutting, 1 otherwise.
					blitMaterial.SetFloat(_cuttingreflectionId, cameraLutDefine._cuttingReflection ? 0f : 1f);
					// The layer modifier is applied per material, leaving the global noise factor
					// unchanged.
					blitMaterial.SetFloat(_noiseFactorId, Shader.GetGlobalFloat(_noiseFactorId) * cameraLutDefine._waterNoiseModifer);
					// The generator is updated with the eased light intensity and written to the
					// material only when the main LUT is in use.
					if (_useMainLuts) {
						_lutGenerator.UpdateLut(_lightIntensityFinal);
						_lutGenerator.ApplyLutToMaterial(blitMaterial);
					}
					Graphics.Blit(workingTexture, destination, blitMaterial);
					_firstWater = false;
				} else {
					Graphics.Blit(workingTexture, destination, _blitMaterial);
				}

				// The occluder and volume textures take the raw layer image, not the composite.
				if (_cameraLutDefines[i]._occludeSun) {
					Graphics.Blit(workingTexture, _sunOccluderTexture, _sunOcclusionBlitMaterial);
				}

				if(_cameraLutDefines[i]._specialVolumeLightCast) {
					Graphics.Blit(workingTexture, _volumeLightTexture);
				}

				// Blits with _betweenPassClear into workingTexture so the next layer, which does
				// not clear, starts from what that material leaves there.
				Graphics.Blit(destination, workingTexture, _betweenPassClear);

				}
			}

			// If no layer was drawn, the unprocessed source is passed through.
			if (!_firstLayer) {
				Graphics.Blit(source, destination);
			}

			//Blit the combined work to the occlusion map so sun can use it for cubes
			Graphics.Blit(_pseudoInsideTexture, _sunOccluderTexture, _sunOcclusionBlitMaterial);

			// The sun occluder image, now holding the pseudo-inside composite too, is blitted into
			// the volume light texture.
			Graphics.Blit(_sunOccluderTexture, _volumeLightTexture, _volumeOccludeBlitMaterial);
			
			Shader.SetGlobalTexture("_SunOcclusionTexture", _sunOccluderTexture);

		} finally {
			// Reset camera settings
			_lutCamera.targetTexture = _lightCamera.targetTexture = null;
			// Temporaries are released even if a pass throws; the camera targets are cleared first
			// so none still points at them.
			RenderTexture.ReleaseTemporary(workingTexture);
			RenderTexture.ReleaseTemporary(lightTexture);
			RenderTexture.ReleaseTemporary(workingTexture2);
			_srcCamera.transform.localPosition = Vector3.zero;

			// Put back the original invoke action
			canvasListActionRegistry.SetValue(null, invokeAction);
			// Pairs with the disable at the start of the frame.
			GUI.enabled = true;
		}
	}

	// Debug Functions
	public void SaveLayersToDisk() {
		if (_layerTextures.Count == 0)
			return;
		
		string filename = "LayerScreenshots\\LS-";
		if (LevelTransitioner.GetInstance().CurrentLevel != null) {
			filename += LevelTransitioner.GetInstance().CurrentLevel.levelName;
		}
		else {
			filename += "None";
			Debug.LogError("In 'CameraLutLayerManager.SaveLayersToDisk' LevelTransitioner.CurrentLevel is null which prevent the right naming of the folder for the layout screenshots. Although, screenshots were still taken.");
		}
		filename += "-" + DateTime.Now.ToString("HH_mm_ss");

		Directory.CreateDirectory(filename);

		var rendTex = new Texture2D(_layerTextures[0].width, _layerTextures[0].height, TextureFormat.ARGB32, false);
		foreach (RenderTexture tex in _layerTextures) {
			RenderTexture.active = tex;

			rendTex.ReadPixels(new Rect(0, 0, rendTex.width, rendTex.height), 0, 0);
			GameUtil.mainCamera.targetTexture = null;
			RenderTexture.active = null; 

			byte[] bytes = rendTex.EncodeToPNG();
			var stream = File.OpenWrite(Path.Combine(filename, tex.name + ".png"));
			stream.Write(bytes, 0, bytes.Length);
			stream.Close();
		}
		Destroy(rendTex);
	}
	
	/// <summary>
	/// Builds the inside composites for every layer with _hasInside, farthest first: each layer is
	/// drawn once, then blitted with main LUTs off into insideTexture and, unless the flag disables
	/// it, with LUTs into pseudoInsideTexture.
	/// </summary>
	private void RenderInside(tk2dCamera tk2dCam, float currentZoom, RenderTexture lightTexture, RenderTexture tempTexture, RenderTexture insideTexture, RenderTexture pseudoInsideTexture) {
		// Both composites are cleared once per frame, before any layer adds to them.
		RenderTexture temp = RenderTexture.active;
		RenderTexture.active = pseudoInsideTexture;
		GL.Clear(true, true, Color.clear);

		RenderTexture.active = insideTexture;
		GL.Clear(true, true, Color.clear);
		RenderTexture.active = temp;

		// Restored before each layer so the zoom never compounds, and again after the loop.
		Matrix4x4 oldProjectionLut = _lutCamera.projectionMatrix;

		// The same flag also turns off lights for inside layers.
		bool doPseudoInside = !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_PSEUDO_INSIDE);

		for (int i = _cameraLutDefines.Count - 1; i >= 0; i--) {
			CameraLutDefine cameraLutDefine = _cameraLutDefines[i];

			if(cameraLutDefine._debugDisable || !cameraLutDefine._hasInside)
				continue;

			// The hash check runs before the default assignment below, so it uses the textures as
			// set.
			if (_lutGenerator._basedOnHash1 != cameraLutDefine.lut1Hash || _lutGenerator._basedOnHash2 != cameraLutDefine.lut2Hash) {
				_lutGenerator.Convert(cameraLutDefine.lut1, cameraLutDefine.lut2, true);
			}
			
			_lutGenerator.intensity = cameraLutDefine.curve.Evaluate(_lerpValue);

			// Compute correct zoom factor
			float zoomFactor = (_referenceScale + (currentZoom - _referenceScale) * cameraLutDefine._parallaxScale) / currentZoom;

			// Set zoom factor
			_lutCamera.projectionMatrix = oldProjectionLut;
			CopyCameraProjectionWithZoom(_lutCamera, _lutCamera, zoomFactor);

			// If lut is null we assign a default one
			if (cameraLutDefine.lut1 == null)
				cameraLutDefine.lut1 = _defaultLut;
			if (cameraLutDefine.lut2 == null)
				cameraLutDefine.lut2 = _defaultLut;

			// We assign the world position and scale of the lut camera to the source camera
			_lutCamera.nearClipPlane = _lightCamera.nearClipPlane = cameraLutDefine._startingZ;
			// Unlike the main pass, the far plane equals the next layer's start with no 0.0001
			// gap.
			_lutCamera.farClipPlane = _lightCamera.farClipPlane = (i < _cameraLutDefines.Count - 1) ? _cameraLutDefines[i + 1]._startingZ : (_lutCamera.nearClipPlane + 1000f);

			_lutCamera.transform.localPosition = (cameraLutDefine._isMoving ? (Vector3)_offset : Vector3.zero);
			_lutCamera.transform.localRotation = (cameraLutDefine._isMoving ? Quaternion.AngleAxis(_angle, Vector3.forward) : Quaternion.identity);
			_lutCamera.transform.localRotation = _lutCamera.transform.localRotation;

			// Set camera settings
			_lutCamera.backgroundColor = Color.clear;
			// Outside play mode the camera draws nothing.
			_lutCamera.cullingMask = Application.isPlaying ? _cullingMask : 0;
			_lutCamera.clearFlags = CameraClearFlags.SolidColor;
			// Character layers render into the mipmapped _insideShadowTexture; others use the
			// temporary texture.
			_lutCamera.targetTexture = cameraLutDefine._lutLayerType == LutLayerType.LUT_CHARACTER ? _insideShadowTexture : tempTexture;
			// The camera is raised 1000 units for this render and lowered by the same amount at
			// the end of the iteration.
			_lutCamera.transform.position = _lutCamera.transform.position + (Vector3.up * 1000);

			bool doLight = cameraLutDefine._hasLights && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LIGHT) && doPseudoInside;
			if (doLight) {
				// Draws lights from the raised position without occlusion.
				CalculateLightInformation(cameraLutDefine, lightTexture, false, true);
				Shader.DisableKeyword("DISABLE_LIGHTS");
			}
			else {
				Shader.EnableKeyword("DISABLE_LIGHTS");
			}

			_debugRenderCount++;
			_lutCamera.Render();

			// Apply LUTs
			_lutGenerator.UpdateLut(_lightIntensityFinal);
			// The main LUT is applied to _blitMaterial now, for the pseudo-inside blit below.
			_lutGenerator.ApplyLutToMaterial(_blitMaterial); // "Pseudo-Inside" LUT

			// Extra LUTs are removed and DISABLE_LUTS set, so the inside blit is uncoloured by
			// LUTs.
			DisableLuts(true);
			Shader.EnableKeyword("DISABLE_LUTS");
			Graphics.Blit(_lutCamera.targetTexture, insideTexture, _blitMaterial); // Regular inside LUT

			// LUTs turn back on for the pseudo-inside blit unless the flag disables them.
			if(!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_LUTS)) {
				Shader.DisableKeyword("DISABLE_LUTS");
			}

			if (doPseudoInside) {
				if (doLight && cameraLutDefine._applyLightToPseudoInside) {
					// An additive light pass offset by -1000 puts the light camera back at the
					// unraised height.
					CalculateLightInformation(cameraLutDefine, lightTexture, true, true, -1000);
				}
				
				// Extra LUTs marked _ignorePseudoInside are not applied here.
				EnableLuts(true);

				Graphics.Blit(_lutCamera.targetTexture, pseudoInsideTexture, _blitMaterial); //Pseudoinside
			}
			// Clears the temporary texture before the next layer.
			Graphics.Blit(insideTexture, tempTexture, _betweenPassClear);

			_lutCamera.transform.position = _lutCamera.transform.position - (Vector3.up * 1000);

			// Reset camera clear flags
			_lutCamera.clearFlags = CameraClearFlags.SolidColor;

		}

		// Leaves the LUT camera with the projection it had on entry.
		_lutCamera.projectionMatrix = oldProjectionLut;
	}

	/// <summary>
	/// Draws the light texture from the LUT camera's view; does nothing for layers without lights.
	/// The additive pass keeps earlier lights instead of clearing.
	/// </summary>
	private void CalculateLightInformation(CameraLutDefine cameraLutDefine, RenderTexture lightTexture, bool additivePass = false, bool disableOcclusion = false, float yOffset = 0) {
		if (cameraLutDefine._hasLights) {
			// The light camera follows the LUT camera's position, rotation, projection and
			// viewport, shifted vertically by yOffset.
			_lightCamera.transform.position = _lutCamera.transform.position + (Vector3.up * yOffset);
			_lightCamera.transform.rotation = _lutCamera.transform.rotation;
			_lightCamera.projectionMatrix = _lutCamera.projectionMatrix;
			_lightCamera.rect = _lutCamera.rect;

			if (additivePass) {
				_lightCamera.clearFlags = CameraClearFlags.Nothing;
			} else {
				_lightCamera.clearFlags = CameraClearFlags.SolidColor;
			}
			
			int oldLightCameraCullingMask = _lightCamera.cullingMask;
			
			// Light objects draw with these blend settings only during this pass; the values after
			// the render restore the defaults set in Awake plus the additive and op entries.
			Shader.EnableKeyword("LIGHT_PASS");
			Shader.SetGlobalInt("_LightObjectBlend1", (int)UnityEngine.Rendering.BlendMode.Zero);
			Shader.SetGlobalInt("_LightObjectBlend2", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			Shader.SetGlobalInt("_LightObjectAdditiveBlend2", (int)UnityEngine.Rendering.BlendMode.One);
			Shader.SetGlobalInt("_LightObjectBlend3", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			Shader.SetGlobalInt("_LightObjectBlend4", (int)UnityEngine.Rendering.BlendMode.One);
			Shader.SetGlobalInt("_LightObjectBlendOp", (int)UnityEngine.Rendering.BlendOp.ReverseSubtract);

			// Without occlusion the light camera keeps only layers 18 and 19; its previous mask is
			// restored after rendering.
			if (!cameraLutDefine._hasLightOcclusion || disableOcclusion) {
				_lightCamera.cullingMask = 786432; // (1 << 19 | 1 << 18)
			}

			_debugRenderCount++;
			_lightCamera.Render();
			
			_lightCamera.cullingMask = oldLightCameraCullingMask;
			
			Shader.SetGlobalInt("_LightObjectBlend1", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			Shader.SetGlobalInt("_LightObjectBlend2", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			Shader.SetGlobalInt("_LightObjectAdditiveBlend2", (int)UnityEngine.Rendering.BlendMode.One);
			Shader.SetGlobalInt("_LightObjectBlend3", (int)UnityEngine.Rendering.BlendMode.One);
			Shader.SetGlobalInt("_LightObjectBlend4", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			Shader.SetGlobalInt("_LightObjectBlendOp", (int)UnityEngine.Rendering.BlendOp.Add);
			
			Shader.DisableKeyword("LIGHT_PASS");

			// Published after every light pass with the eased intensity.
			Shader.SetGlobalFloat("_GlobalLightModifier", _lightIntensityFinal);
		}
	}

	/// <summary>
	/// Writes up to three active extra LUTs into slots 0 to 2 of both blit materials; for
	/// pseudo-inside, LUTs marked _ignorePseudoInside are skipped. Always re-enables the main LUT.
	/// </summary>
	public void EnableLuts(bool isPseudoInside) {
		AddPostProcessLut activeExtraLut = GetActiveExtraLut(0);
		if (activeExtraLut) {
			if (!isPseudoInside || !activeExtraLut._ignorePseudoInside) {
				activeExtraLut.SetupExtraLut(_blitMaterial, 0);
				activeExtraLut.SetupExtraLut(_altBlitMaterial, 0);
			}
		}
		activeExtraLut = GetActiveExtraLut(1);
		if (activeExtraLut) {
			if (!isPseudoInside || !activeExtraLut._ignorePseudoInside) {
				activeExtraLut.SetupExtraLut(_blitMaterial, 1);
				activeExtraLut.SetupExtraLut(_altBlitMaterial, 1);
			}
		}
		activeExtraLut = GetActiveExtraLut(2);
		if (activeExtraLut) {
			if (!isPseudoInside || !activeExtraLut._ignorePseudoInside) {
				activeExtraLut.SetupExtraLut(_blitMaterial, 2);
				activeExtraLut.SetupExtraLut(_altBlitMaterial, 2);
			}
		}
		_useMainLuts = true;
	}

	/// <summary>
	/// Clears extra LUTs on both blit materials; the main LUT flag is cleared only when requested.
	/// </summary>
	public void DisableLuts(bool disableMainLut) {
		DisableMaterialLuts(_blitMaterial);
		DisableMaterialLuts(_altBlitMaterial);
		if (disableMainLut) {
			_useMainLuts = false;
		}
	}

	/// <summary>
	/// Zeroes the intensity and disables the keyword for each of the three extra-LUT slots.
	/// </summary>
	public void DisableMaterialLuts(Material aMaterial) {
		aMaterial.SetFloat("_ExtraLutIntensity1", 0);
		aMaterial.DisableKeyword("EXTRA_LUT_ENABLED_1");
		aMaterial.SetFloat("_ExtraLutIntensity2", 0);
		aMaterial.DisableKeyword("EXTRA_LUT_ENABLED_2");
		aMaterial.SetFloat("_ExtraLutIntensity3", 0);
		aMaterial.DisableKeyword("EXTRA_LUT_ENABLED_3");
	}

	/// <summary>
	/// True if the main LUT is in use or at least one extra LUT has a positive intensity.
	/// </summary>
	private bool HasActiveLut() {
		if (_useMainLuts) {
			return true;
		} else if (GetActiveExtraLut(0) != null) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// A duplicate only logs a warning and is still added, so it then appears twice.
	/// </summary>
	public void AddCameraLutDefine(CameraLutDefine define, Transform source) {
		if (_cameraLutDefines.Contains(define)) {
			Debug.LogWarning("WTH!? " + define._source.name + " already present !!");
		}
		_cameraLutDefines.Add(define);
		// Sorted ascending by _startingZ; List.Sort is not stable, so the order among equal values
		// can change on each add.
		_cameraLutDefines.Sort(delegate (CameraLutDefine a, CameraLutDefine b) {
			return a._startingZ.CompareTo(b._startingZ);
		}); // Rearrange from closest to biggest
		// Assigned after the sort; layer-change subscribers see the new source.
		define._source = source;

		ActionDelegateOverride.Invoke(LutLayersChanged);
	}

	/// <summary>
	/// Removes the first matching entry, re-sorts and notifies subscribers.
	/// </summary>
	public void RemoveCameraLutDefine(CameraLutDefine define) {
		_cameraLutDefines.Remove(define);
		_cameraLutDefines.Sort(delegate (CameraLutDefine a, CameraLutDefine b) {
			return a._startingZ.CompareTo(b._startingZ);
		}); // Rearrange from closest to biggest

		ActionDelegateOverride.Invoke(LutLayersChanged);
	}

	/// <summary>
	/// Returns the index-th extra LUT with positive intensity, in registration order. Example:
	/// intensities 0, 0.5, 1 and index 1 returns the third. A negative index returns the first
	/// entry regardless of intensity; an index at or past the count returns null.
	/// </summary>
	public AddPostProcessLut GetActiveExtraLut(int index) {
		if (index >= _extraLuts.Count)
			return null;

		for (int i = 0; i < _extraLuts.Count; i++) {
			if (_extraLuts[i]._intensity > 0) {
				index--;
			}

			if (index < 0) {
				return _extraLuts[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns 0 when no layer with a pivot covers the given Z.
	/// </summary>
	public float GetReflectionYFromZ(float zValue) {
		CameraLutDefine usedDefine = GetUsedCameraLutDefine(zValue);
		if (usedDefine != null) {
			return usedDefine._reflectionPivot.transform.position.y;
		}
		return 0f;
	}

	/// <summary>
	/// Uses the same bands as the render loop; a layer without a pivot is skipped but still ends
	/// the band below it. With layers at 0 and 10, Z 9.99995 falls in the gap and returns null.
	/// </summary>
	public CameraLutDefine GetUsedCameraLutDefine(float zValue) {
		for (int i = _cameraLutDefines.Count - 1; i >= 0; i--) {
			CameraLutDefine cameraLutDefine = _cameraLutDefines[i];
			if (cameraLutDefine._reflectionPivot == null)
				continue;
			
			float _stZ = cameraLutDefine._startingZ;
			float _endZ = (i < _cameraLutDefines.Count - 1) ? (_cameraLutDefines[i + 1]._startingZ - 0.0001f) : (_stZ + 1000f);
			if (_stZ <= zValue && _endZ >= zValue) {
				return cameraLutDefine;
			}
		}

		return null;
	}

	/// <summary>
	/// Scales the X and Y terms of the source projection; target and source may be the same camera,
	/// in which case the factor compounds on its current matrix.
	/// </summary>
	public void CopyCameraProjectionWithZoom(Camera target, Camera source, float zoomFactor) {
		Matrix4x4 zoomedProjection = source.projectionMatrix;
		zoomedProjection.m00 *= zoomFactor;
		zoomedProjection.m11 *= zoomFactor;

		target.projectionMatrix = zoomedProjection;
	}

	/// <summary>
	/// Registration order decides the slot GetActiveExtraLut gives each LUT; duplicates are not
	/// checked.
	/// </summary>
	public void AddExtraLut(AddPostProcessLut extraLut) {
		_extraLuts.Add(extraLut);
	}

	public void RemoveExtraLut(AddPostProcessLut extraLut) {
		_extraLuts.Remove(extraLut);
	}

	/// <summary>
	/// Returns a new list of starting Zs for flagged layers, in ascending list order.
	/// </summary>
	public List<float> GetActiveCharacterLightLayers() {
		List<float> cameraLightLayerZList = new List<float>();
		for (int i = 0; i < _cameraLutDefines.Count; i++) {
			CameraLutDefine cameraLutDefine = _cameraLutDefines[i];
			if (cameraLutDefine._isCharacterLightLayer) {
				cameraLightLayerZList.Add(cameraLutDefine._startingZ);
			}
		}
		return cameraLightLayerZList;
	}

	/// <summary>
	/// Blits _insideTexture onto itself with the editor clear material when the application quits.
	/// </summary>
	void OnApplicationQuit() {
		Graphics.Blit(_insideTexture, _insideTexture, _editorClear);
	}

	/// <summary>
	/// Clears the command buffer and records a draw of each extra sun occluder with its shared
	/// material into rt, using cam's view and projection matrices.
	/// </summary>
	private void RebuildCommandBuffer(RenderTexture rt, Camera cam) {
		RenderTargetIdentifier target = new RenderTargetIdentifier(rt);

		_commandBuffer.Clear();
		_commandBuffer.SetRenderTarget(target);
		_commandBuffer.SetViewProjectionMatrices(cam.worldToCameraMatrix, cam.projectionMatrix);
		
		if (_extraInvisibleSunOccluders.Count > 0) {
			for (int i = 0; i < _extraInvisibleSunOccluders.Count; i++) {
				_commandBuffer.DrawRenderer(_extraInvisibleSunOccluders[i], _extraInvisibleSunOccluders[i].sharedMaterial);
			}
		}
	}
}
