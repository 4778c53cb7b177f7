/*
 * Tints objects according to how many of a set of game flags are held. The fraction of observed
 * flags that are set picks a color between _fromColor and _toColor. That color is applied to the
 * colorable components found under the configured objects. Components are gathered once in Awake.
 * Flags are checked then or on each enable, and also on each flag change while active when
 * listening is turned on. RestrictColorChange decides whether the blend replaces the color, the
 * alpha, or both.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColorBlendWithFlagCounter : MonoBehaviour, IFlagListener
{
	public Color _fromColor;

	public Color _toColor;

	public List<SearchableGameFlag> _observedFlags = new List<SearchableGameFlag>();

	public List<GameObject> _gameObjectsToModify = new List<GameObject>();

	public bool _doCheckOnEachEnable;

	public bool _doCheckOnEachFlagChange;

	public bool _controlAlpha;

	public bool _onlyControlAlpha;

	public bool _onlyBlendMaterial;

	private tk2dBaseSprite[] _tk2dBaseSprites;

	private SpriteRenderer[] _spriteRenderers;

	private MeshFilter[] _meshFilters;

	private TextMesh[] _textMeshes;

	private TextMeshPro[] _textMeshesPro;

	private Text[] _texts;

	private Image[] _images;

	private void Awake()
	{
		// Starting from empty arrays keeps Concat off null values and leaves the loops valid when
		// no objects are listed.
		_tk2dBaseSprites = new tk2dBaseSprite[0];
		_spriteRenderers = new SpriteRenderer[0];
		_meshFilters = new MeshFilter[0];
		_textMeshes = new TextMesh[0];
		_textMeshesPro = new TextMeshPro[0];
		_texts = new Text[0];
		_images = new Image[0];
		foreach (GameObject item in _gameObjectsToModify)
		{
			if (item != null)
			{
				// Each object's children are prepended, so later objects come first, and a child
				// reached from two listed objects is collected twice.
				_tk2dBaseSprites = item.GetComponentsInChildren<tk2dBaseSprite>().Concat(_tk2dBaseSprites).ToArray();
				_spriteRenderers = item.GetComponentsInChildren<SpriteRenderer>().Concat(_spriteRenderers).ToArray();
				_meshFilters = item.GetComponentsInChildren<MeshFilter>().Concat(_meshFilters).ToArray();
				_textMeshes = item.GetComponentsInChildren<TextMesh>().Concat(_textMeshes).ToArray();
				_textMeshesPro = item.GetComponentsInChildren<TextMeshPro>().Concat(_textMeshesPro).ToArray();
				_texts = item.GetComponentsInChildren<Text>().Concat(_texts).ToArray();
				_images = item.GetComponentsInChildren<Image>().Concat(_images).ToArray();
			}
		}
		// When checks run on enable, the Awake check is skipped because OnEnable follows it.
		if (!_doCheckOnEachEnable)
		{
			CheckFlags();
		}
	}

	private void OnEnable()
	{
		if (_doCheckOnEachEnable)
		{
			CheckFlags();
		}
		if (_doCheckOnEachFlagChange)
		{
			// Registered only while enabled; the matching removal is in OnDisable.
			GameFlagManager.GetInstance().AddFlagListener(this);
		}
	}

	private void OnDisable()
	{
		if (_doCheckOnEachFlagChange)
		{
			GameFlagManager.GetInstance().RemoveFlagListener(this);
		}
	}

	public void FlagChanged(GameFlag flag, bool hasFlag)
	{
		CheckFlags();
	}

	public bool IsTemporary()
	{
		return false;
	}

	private void CheckFlags()
	{
		float setFlagRatio = 0f;
		foreach (SearchableGameFlag observedFlag in _observedFlags)
		{
			if (GameFlagManager.GetInstance().HasFlag(observedFlag))
			{
				setFlagRatio += 1f;
			}
		}
		// Example: 3 of 4 flags set gives 0.75, so the color sits 75% of the way to _toColor. An
		// empty flag list gives 0, which is _fromColor.
		setFlagRatio = ((_observedFlags.Count != 0) ? (setFlagRatio / _observedFlags.Count) : 0f);
		Color blendedColor = Color.Lerp(_fromColor, _toColor, setFlagRatio);
		// Drops mesh filters on tk2d sprites or TextMeshPro objects, which are tinted through
		// their own components, and meshes without vertex colors. The stored array is narrowed in
		// place on each check.
		_meshFilters = _meshFilters.Where((MeshFilter p) => p.GetComponent<tk2dBaseSprite>() == null && p.GetComponent<TextMeshPro>() == null && p.mesh.colors.Length != 0).ToArray();
		if (!_onlyBlendMaterial)
		{
			foreach (tk2dBaseSprite tk2dBaseSprite in _tk2dBaseSprites)
			{
				tk2dBaseSprite.color = RestrictColorChange(tk2dBaseSprite.color, blendedColor);
			}
			foreach (SpriteRenderer spriteRenderer in _spriteRenderers)
			{
				spriteRenderer.color = RestrictColorChange(spriteRenderer.color, blendedColor);
			}
			foreach (MeshFilter meshFilter in _meshFilters)
			{
				Mesh mesh = meshFilter.mesh;
				if (mesh != null)
				{
					Vector3[] vertices = mesh.vertices;
					Color32[] vertexColors = mesh.colors32;
					// Iterates over the vertex count; the filter above kept only meshes that have
					// vertex colors.
					for (int k = 0; k < vertices.Length; k++)
					{
						vertexColors[k] = RestrictColorChange(vertexColors[k], blendedColor);
					}
					mesh.colors32 = vertexColors;
				}
			}
			foreach (TextMesh textMesh in _textMeshes)
			{
				textMesh.color = RestrictColorChange(textMesh.color, blendedColor);
			}
			foreach (TextMeshPro textMeshPro in _textMeshesPro)
			{
				textMeshPro.color = RestrictColorChange(textMeshPro.color, blendedColor);
			}
			foreach (Text text in _texts)
			{
				// UI Text and Image are tinted through their CanvasRenderer color, which
				// multiplies with the graphic's own color rather than replacing it.
				text.canvasRenderer.SetColor(RestrictColorChange(text.canvasRenderer.GetColor(), blendedColor));
			}
			foreach (Image image in _images)
			{
				image.canvasRenderer.SetColor(RestrictColorChange(image.canvasRenderer.GetColor(), blendedColor));
			}
		}
		else
		{
			// In material-only mode, only tk2d sprites are touched, with the blend written into
			// the _ColorMult property of the renderer's material. Other component kinds keep their
			// colors.
			foreach (tk2dBaseSprite tk2dBaseSprite in _tk2dBaseSprites)
			{
				tk2dBaseSprite.CachedRenderer.material.SetColor("_ColorMult", RestrictColorChange(tk2dBaseSprite.color, blendedColor));
			}
		}
	}

	/// <summary>
	/// Three modes. _controlAlpha alone returns the full blend. _onlyControlAlpha keeps the base
	/// RGB and takes only the blend's alpha, whatever _controlAlpha is. Otherwise the blend's RGB
	/// is combined with the base alpha, e.g. base (1,1,1,0.5) and blend (1,0,0,1) give (1,0,0,0.5).
	/// </summary>
	private Color RestrictColorChange(Color baseColor, Color newColor)
	{
		if (_controlAlpha && !_onlyControlAlpha)
		{
			return newColor;
		}
		if (_onlyControlAlpha)
		{
			return new Color(baseColor.r, baseColor.g, baseColor.b, newColor.a);
		}
		return new Color(newColor.r, newColor.g, newColor.b, baseColor.a);
	}
}
