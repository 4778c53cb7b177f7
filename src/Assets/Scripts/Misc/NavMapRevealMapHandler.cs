/*
 * Keeps a render texture of which parts of a map have been revealed, drawn by the camera on this
 * object and framed to the fog renderer's bounds. While the boat is moving or one of three game
 * flags is set, LateUpdate creates the texture when needed, renders into it and, in async mode,
 * keeps one GPU readback request running. Clear flags are switched to Nothing after the first
 * load, so each render adds to what is already in the texture. IsPositionVisible samples the
 * readback copy, or a synchronous copy, and treats alpha of at least 0.1 as revealed. The texture
 * is saved as raw Alpha8 bytes before each save, on destroy and on quit, and restored one second
 * after the texture is created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class NavMapRevealMapHandler : MonoBehaviour
{
	public Material _material;
	public Material _maskMaterial;
	public Material _FOWDataMaterial;
	public MeshRenderer _fogRenderer;
	private Camera _camera;
	private RenderTexture _texture;
	private int _cullingMask;
	private float _nearClipPlane;
	private float _farClipPlane;
	private float _depth;

    /// <summary>
    /// Cached set of renderers that PerformRender draws; it stays unchanged until
    /// RefreshMapRevealRenderers runs again.
    /// </summary>
    private List<Renderer> _allMapRevealRenderers = new List<Renderer>();

    public void RefreshMapRevealRenderers()
    {
        _allMapRevealRenderers.Clear();
        // The true argument includes inactive children, so objects activated later are already in
        // the list; PerformRender skips them while they are off.
        Renderer[] renderers = transform.root.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            // Layer bit test: a renderer on layer 8 gives 1 << 8 = 256 and is kept only if bit 256
            // is set in the camera's culling mask. Needs _camera to be assigned first.
            if ((1 << renderer.gameObject.layer & _camera.cullingMask) != 0)
            {
                _allMapRevealRenderers.Add(renderer);
            }
        }
    }

    CommandBuffer commandBuffer;
    public bool bUseAsyncRead = true;
    public bool useOptimizedRendering = true;

    Texture2D _tempTexture;

    public int _width = 2048;
    public int _height = 2048;

    /// <summary>
    /// Draws the cached renderers with their shared materials through one reusable command buffer.
    /// The buffer is cleared after it executes so the next frame does not replay this frame's
    /// draws. Returns false without drawing anything when optimized rendering is off.
    /// </summary>
    public bool PerformRender(ScriptableRenderContext context)
    {
        if (useOptimizedRendering)
        {
            context.SetupCameraProperties(_camera, false);
            context.DrawSkybox(_camera);

            foreach (Renderer renderer in _allMapRevealRenderers)
            {
                if (!renderer.enabled || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                commandBuffer.DrawRenderer(renderer, renderer.sharedMaterial);
            }

            context.ExecuteCommandBuffer(commandBuffer);
            commandBuffer.Clear();
            context.Submit();

            return true;
        }

        return false;
    }

    private void Awake()
	{
		// Must be assigned before RefreshMapRevealRenderers, which reads the camera's culling
		// mask.
		_camera = GetComponent<Camera>();
		_fogRenderer.enabled = true;
		SaveManager.GetInstance().BeforeSaveGame += SaveMapReveal;

        RefreshMapRevealRenderers();

        commandBuffer = new CommandBuffer { name = gameObject.name };
    }

	private void OnDestroy()
	{
        if (bUseAsyncRead)
        {
            _readBackData.request.WaitForCompletion();
        }

		// Saving comes before the release because SaveMapReveal reads pixels from _texture.
		if (_texture != null)
		{
			SaveMapReveal();
			_texture.Release();
			Destroy(_texture);
		}
		SaveManager.GetInstance().BeforeSaveGame -= SaveMapReveal;
	}

	private void OnApplicationQuit()
	{
		if (_texture != null)
		{
			SaveMapReveal();
		}
	}

	/// <summary>
	/// A single render with a transparent solid clear wipes the accumulated reveal; clear flags
	/// then go back to Nothing and the empty state is written to the save.
	/// </summary>
	private void ClearMapReveal()
	{
		_camera.clearFlags = CameraClearFlags.SolidColor;
		_camera.backgroundColor = Color.clear;
		_camera.Render();
		_camera.clearFlags = CameraClearFlags.Nothing;
		SaveMapReveal();
	}

	private struct ReadBackData
	{
		public AsyncGPUReadbackRequest request;
		public Color32[] colorData;
		public int width;
		public int height;
		public Texture2D texture;
	}

	ReadBackData _readBackData;

	/// <summary>
	/// Returns true only in async mode once at least one readback has arrived. The CPU texture is
	/// rebuilt whenever the readback size differs from it, and the latest pixels are uploaded on
	/// every call.
	/// </summary>
	private bool UpdateReadBackTexture()
	{
		if (!bUseAsyncRead)
		{
			return false;
		}

		if (_readBackData.colorData == null)
		{
			// Not yet recieved GPU readback
			return false;
		}

		if (_readBackData.texture != null)
		{
			if (_readBackData.texture.width != _readBackData.width || _readBackData.texture.height != _readBackData.height)
			{
				Destroy(_readBackData.texture);
				_readBackData.texture = null;
			}
		}

		if (_readBackData.texture == null)
		{
			_readBackData.texture = new Texture2D(_readBackData.width, _readBackData.height, TextureFormat.ARGB32, false);
		}

		// Copy input color data to temp texture
		_readBackData.texture.SetPixels32(_readBackData.colorData);
		_readBackData.texture.Apply();

		return true;
	}

	private void LateUpdate()
	{
		// && binds tighter than ||, so this reads as (boat manager exists and speed > 0) or any of
		// the three flags.
		if (GameUtil.BoatMovementManager != null && GameUtil.BoatMovementManager.currentBoatSpeed > 0f || (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP) || GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_BUILDING_OCCUPIED) || GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_EVENT_FAST_TRAVEL)))
		{
			if (_texture == null || _texture.width != _width || _texture.height != _height)
			{
				// Create Rendertexture if don't have one or size changed
				if (_texture != null)
				{
					_texture.Release();
					Destroy(_texture);
				}

				// The new texture starts with a transparent clear; SetClearModeAfterDelay then
				// loads the saved reveal and switches clear flags to Nothing so later renders
				// accumulate.
				_texture = new RenderTexture(_width, _height, 0, RenderTextureFormat.ARGB32);
				_camera.clearFlags = CameraClearFlags.SolidColor;
				_camera.backgroundColor = Color.clear;
				StartCoroutine(SetClearModeAfterDelay());

				if (_material != null)
				{
					_material.SetTexture("_MainTex", _texture);
				}

				_camera.targetTexture = _texture;
				// Fits the orthographic view to the fog bounds: extents of 50 by 25 give
				// orthographicSize 25 and aspect 2. Z is kept so the camera's depth offset stays
				// the same.
				_camera.orthographicSize = _fogRenderer.bounds.extents.y;
				_camera.aspect = _fogRenderer.bounds.extents.x / _fogRenderer.bounds.extents.y;
				_camera.transform.position = new Vector3(
					_fogRenderer.bounds.center.x,
					_fogRenderer.bounds.center.y,
					_camera.transform.position.z);

                if (useOptimizedRendering)
                {
                    _camera.Render();
                }
			}

            if (useOptimizedRendering)
            {
                _camera.enabled = true;
            }
            else
            {
                _camera.enabled = false;
                _camera.Render();
            }

			if (bUseAsyncRead)
			{
				// The pixel array is reused when the length matches, so it is reallocated only
				// after a size change.
				if (_readBackData.request.done && !_readBackData.request.hasError)
				{
					// Get readback data
					var colorData = _readBackData.request.GetData<Color32>();
					if (_readBackData.colorData == null || _readBackData.colorData.Length != colorData.Length)
					{
						_readBackData.colorData = colorData.ToArray();
					}
					else
					{
						colorData.CopyTo(_readBackData.colorData);
					}

					_readBackData.width = _readBackData.request.width;
					_readBackData.height = _readBackData.request.height;
				}

				// A new request goes out only after the previous one has finished or failed, so at
				// most one readback is pending at a time.
				if (_readBackData.request.done || _readBackData.request.hasError)
				{
					_readBackData.request = AsyncGPUReadback.Request(_texture);
				}
			}
			else
			{
				if (_readBackData.texture != null)
				{
					Destroy(_readBackData.texture);
					_readBackData.texture = null;
				}

				_readBackData.colorData = null;
			}
		}
		else
		{
			_camera.enabled = false;
		}

		// Drops the synchronous snapshot made by IsPositionVisible, so calls after this point read
		// fresh pixels.
		if (_tempTexture != null)
		{
			Destroy(_tempTexture);
			_tempTexture = null;
		}
	}

	private IEnumerator SetClearModeAfterDelay()
	{
		// Delay required to load a player save
		yield return new WaitForSeconds(1.0f);
		LoadMapReveal();
		_camera.clearFlags = CameraClearFlags.Nothing;
	}

	/// <summary>
	/// With no texture yet, every position counts as visible.
	/// </summary>
	public bool IsPositionVisible(Vector2 position)
	{
		if (_texture == null)
		{
			// Texture doesn't exist yet, return true.
			return true;
		}

		// The camera renders into _texture, so screen coordinates are pixel coordinates in that
		// texture.
		Vector2 pixelPos = _camera.WorldToScreenPoint(position);
		Color color;
		if (UpdateReadBackTexture())
		{
			color = _readBackData.texture.GetPixel((int)pixelPos.x, (int)pixelPos.y);
		}
		else
		{
			// Synchronous getpixels
			if (_tempTexture == null)
			{
				_tempTexture = new Texture2D(_texture.width, _texture.height, TextureFormat.ARGB32, false);
				var temp = RenderTexture.active;
				RenderTexture.active = _texture;
				_tempTexture.ReadPixels(new Rect(0, 0, _texture.width, _texture.height), 0, 0);
				RenderTexture.active = temp;
			}

			color = _tempTexture.GetPixel((int)pixelPos.x, (int)pixelPos.y);
		}

		return color.a >= 0.1f;
	}

	private void SaveMapReveal()
	{
		if (_texture == null)
		{
			return;
		}

		// Alpha8 keeps only the reveal alpha, one byte per pixel: 2048 x 2048 gives 4,194,304
		// bytes.
		Texture2D texture = new Texture2D(_texture.width, _texture.height, TextureFormat.Alpha8, false);
		RenderTexture temp_render_texture = RenderTexture.active;
		RenderTexture.active = _texture;

		texture.ReadPixels(new Rect(0, 0, _texture.width, _texture.height), 0, 0);

		RenderTexture.active = temp_render_texture;

		SaveManager.GetInstance().CurrentSaveGame._mapReveal = texture.GetRawTextureData();
		Destroy(texture);
	}

	private void LoadMapReveal()
	{
		byte[] textureBytes = SaveManager.GetInstance().CurrentSaveGame._mapReveal;

		// With no saved data the reveal starts fully transparent, that is, nothing revealed.
		if (textureBytes == null || textureBytes.Length == 0)
		{
			RenderTexture.active = _texture;
			GL.Clear(true, true, Color.clear);
		}
		else
		{
			Texture2D texture;

			try
			{
				// If prior texture was 8-bit, we read it this way
				texture = new Texture2D(_texture.width, _texture.height, TextureFormat.Alpha8, false);
				// If the byte count does not fit an Alpha8 texture of the current size, this call
				// throws and the catch branch decodes the bytes as an image instead.
				texture.LoadRawTextureData(textureBytes);
				texture.Apply();
				Graphics.Blit(texture, _texture);
			}
			catch
			{
				// Otherwise, load it as an encoded image
				texture = new Texture2D(_texture.width, _texture.height, TextureFormat.RGBA32, false);
				texture.LoadImage(textureBytes);
				Graphics.CopyTexture(texture, _texture);
			}

			Destroy(texture);
		}
	}
}
