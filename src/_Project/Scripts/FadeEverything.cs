/*
 * Fades the color of tk2d sprites, SpriteRenderers, vertex-colored meshes, TextMesh, TextMeshPro,
 * UI Text, Image and SpriteShapeRenderer components under _targets. OnEnable gathers the
 * components unless they are cached. It then captures a start and an end color for each, with
 * alphas chosen by _fadeType, and stores them in two parallel lists in a fixed type order that
 * UpdateColors walks with one running index. LateUpdate turns the time from
 * GameUtil.GetCurrentTime in _timeMode into a 0–1 factor and ends the sequence once _endTime
 * passes. OnDisable can put the colors back and switch objects off.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.U2D;
using UnityEngine.UI;
using static GameUtil;

public class FadeEverything : SequentiableBehaviour 
{

	public List<GameObject> _targets = new List<GameObject>();

	public float _fadeTime;
	public float _timeBeforeFade;

	public enum FadeType 
	{
		FADE_IN, 
		FADE_OUT, 
		FADE_IN_ALPHA_ONE,
		FADE_IN_ZERO_TO_ONE, // added to control gameobjects objects not affected by setting colour only to alpha. 
		FADE_OUT_ONE_TO_ZERO,
		FADE_TO_ALPHA_VALUE, //Fade to customised alpha value defined in _optionalValue.
		FADE_FROM_VALUE_TO_VALUE //Fade from _optionalStartValue to _optionalValue.
	};
	public FadeType _fadeType;
	public float _optionalValue;
	public float _optionalStartValue;

	public bool _includeInactiveObjects;

	public bool _restoreOnDisable;
	public bool _disableGameObjectsOnDisable;

	public TimeMode _timeMode;


    public bool _cacheRenderers;
    public GameObject[] _disableWhenDone;
    public GameObject[] _enableWhenStarted;

    /// <summary>
    /// When true, only alpha is written and each component keeps its current RGB (see
    /// RestrictColorChange).
    /// </summary>
    [FormerlySerializedAs("_onlyConstrolAlpha")]
    public bool _onlyControlAlpha = true;

	/// <summary>
	/// Entry i belongs to the i-th component counted across all arrays, in the order OnEnable fills
	/// them.
	/// </summary>
	private List<Color> _initialColors = new List<Color>();
	private List<Color> _finalColors = new List<Color>();

    /// <summary>
    /// Filled by FetchRenderers. They stay serialized when _cacheRenderers is set, so OnEnable can
    /// skip the search.
    /// </summary>
    [SerializeField] private tk2dBaseSprite[] _tk2dBaseSprites;
    [SerializeField] private SpriteRenderer[] _spriteRenderers;
    [SerializeField] private MeshFilter[] _meshFilters;
    [SerializeField] private TextMesh[] _textMeshes;
    [SerializeField] private TextMeshPro[] _textMeshesPro;
    [SerializeField] private TextMeshProUGUI[] _textMeshesProUGUI;
    [SerializeField] private Text[] _texts;
    [SerializeField] private Image[] _images;
    [SerializeField] private SpriteShapeRenderer[] _spriteShapeRenderers;

    /// <summary>
    /// Fills the component arrays when _cacheRenderers is on and empties them when it is off.
    /// </summary>
    private void CacheSettingChanged()
    {
        if(_cacheRenderers)
        {
            FetchRenderers();
        }
        else
        {
            ClearRenderers();
        }
    }

    /// <summary>
    /// Starts from empty arrays and, for each non-null target, puts the components found under it
    /// in front of those found so far, so later targets come first. _includeInactiveObjects decides
    /// whether inactive children count.
    /// </summary>
    private void FetchRenderers()
    {
        ClearRenderers();
        foreach(GameObject target in _targets)
        {
            if (target != null)
            {
                _tk2dBaseSprites = target.GetComponentsInChildren<tk2dBaseSprite>(_includeInactiveObjects).Concat(_tk2dBaseSprites).ToArray();
                _spriteRenderers = target.GetComponentsInChildren<SpriteRenderer>(_includeInactiveObjects).Concat(_spriteRenderers).ToArray();
                _meshFilters = target.GetComponentsInChildren<MeshFilter>(_includeInactiveObjects).Concat(_meshFilters).ToArray();
                _textMeshes = target.GetComponentsInChildren<TextMesh>(_includeInactiveObjects).Concat(_textMeshes).ToArray();
                _textMeshesPro = target.GetComponentsInChildren<TextMeshPro>(_includeInactiveObjects).Concat(_textMeshesPro).ToArray();
                _textMeshesProUGUI = target.GetComponentsInChildren<TextMeshProUGUI>(_includeInactiveObjects).Concat(_textMeshesProUGUI).ToArray();
                _texts = target.GetComponentsInChildren<Text>(_includeInactiveObjects).Concat(_texts).ToArray();
                _images = target.GetComponentsInChildren<Image>(_includeInactiveObjects).Concat(_images).ToArray();
                _spriteShapeRenderers = target.GetComponentsInChildren<SpriteShapeRenderer>(_includeInactiveObjects).Concat(_spriteShapeRenderers).ToArray();
            }
        }

        // Keeps only meshes with vertex colors that no tk2d sprite or TextMeshPro text or submesh
        // owns. Those components fade through their own color, and OnEnable reads colors[0], which
        // needs at least one vertex color.
        _meshFilters = (from p in _meshFilters where p.GetComponent<tk2dBaseSprite>() == null && p.GetComponent<TMPro.TMP_Text>() == null && p.GetComponent<TMPro.TMP_SubMesh>() == null && p.GetComponent<TMPro.TMP_SubMeshUI>() == null && p.mesh.colors.Length != 0 select p).ToArray();
    }

    private void ClearRenderers()
    {
        _tk2dBaseSprites = new tk2dBaseSprite[0];
        _spriteRenderers = new SpriteRenderer[0];
        _meshFilters = new MeshFilter[0];
        _textMeshes = new TextMesh[0];
        _textMeshesPro = new TextMeshPro[0];
        _textMeshesProUGUI = new TextMeshProUGUI[0];
        _texts = new Text[0];
        _images = new Image[0];
        _spriteShapeRenderers = new SpriteShapeRenderer[0];
    }

	void OnEnable () 
	{

        if (_enableWhenStarted != null)
        {
            foreach (GameObject go in _enableWhenStarted)
            {
                go.SetActive(true);
            }
        }

        StartSequence();

		// Example: current time 10, _timeBeforeFade 0.5 and _fadeTime 1 give _startTime 10.5 and
		// _endTime 11.5.
		_startTime = GameUtil.GetCurrentTime(_timeMode) + _timeBeforeFade;
		_endTime = GameUtil.GetCurrentTime(_timeMode) + _fadeTime + _timeBeforeFade;

		// These types clear the lists and recapture on every enable. FADE_IN, FADE_OUT and
		// FADE_IN_ALPHA_ONE keep the old entries instead: new ones are appended and then trimmed
		// below, so the colors captured on the first enable stay in use. A FADE_OUT that left
		// alpha at 0 therefore still fades from its first alpha next time.
		if (ShouldResetBaseColors())
		{
			_initialColors.Clear();
			_finalColors.Clear();
		}

        if (!_cacheRenderers)
        {
            FetchRenderers();
        }

		foreach (tk2dBaseSprite s in _tk2dBaseSprites)
		{
			Color finalColor = s.color;
			finalColor.a = GetFinalAlpha(finalColor);
			_finalColors.Add(finalColor);

			Color initialColor = s.color;
			initialColor.a = GetInitialAlpha(initialColor);
			_initialColors.Add(initialColor);
		}

		foreach (SpriteRenderer s in _spriteRenderers)
		{
			Color finalColor = s.color;
			finalColor.a = GetFinalAlpha(finalColor);
			_finalColors.Add(finalColor);

			Color initialColor = s.color;
			initialColor.a = GetInitialAlpha(initialColor);
			_initialColors.Add(initialColor);
		}

		for (int f = 0; f < _meshFilters.Length; f++)
		{
			// colors[0] is present because FetchRenderers keeps only meshes with vertex colors.
			Color finalColor = _meshFilters[f].mesh.colors[0];
			finalColor.a = GetFinalAlpha(finalColor);
			_finalColors.Add(finalColor);

			Color initialColor = _meshFilters[f].mesh.colors[0];
			initialColor.a = GetInitialAlpha(initialColor);
			_initialColors.Add(initialColor);
		}

		foreach (TextMesh s in _textMeshes)
		{
			Color finalColor = s.color;
			finalColor.a = GetFinalAlpha(finalColor);
			_finalColors.Add(finalColor);

			Color initialColor = s.color;
			initialColor.a = GetInitialAlpha(initialColor);
			_initialColors.Add(initialColor);
		}

		foreach (TextMeshPro s in _textMeshesPro)
		{
            Graphic g = s;
			Color finalColor = g.color;
			finalColor.a = GetFinalAlpha(finalColor);
			_finalColors.Add(finalColor);

			Color initialColor = g.color;
			initialColor.a = GetInitialAlpha(initialColor);
			_initialColors.Add(initialColor);
		}
        foreach (TextMeshProUGUI s in _textMeshesProUGUI)
        {
            Color finalColor = s.color;
            finalColor.a = GetFinalAlpha(finalColor);
            _finalColors.Add(finalColor);

            Color initialColor = s.color;
            initialColor.a = GetInitialAlpha(initialColor);
            _initialColors.Add(initialColor);
        }

        foreach (Text s in _texts)
        {
            Graphic g = s;
            // UI Text is faded through its CanvasRenderer color, which UpdateColors sets without
            // RestrictColorChange, so Text.color itself is left untouched.
            Color finalColor = g.canvasRenderer.GetColor();
            finalColor.a = GetFinalAlpha(finalColor);
            _finalColors.Add(finalColor);

            Color initialColor = g.canvasRenderer.GetColor();
            initialColor.a = GetInitialAlpha(initialColor);
            _initialColors.Add(initialColor);
        }

        foreach (Image s in _images)
        {
            Graphic g = s;
            Color finalColor = g.color;
            finalColor.a = GetFinalAlpha(finalColor);
            _finalColors.Add(finalColor);

            Color initialColor = g.color;
            initialColor.a = GetInitialAlpha(initialColor);
            _initialColors.Add(initialColor);
        }

        foreach (SpriteShapeRenderer s in _spriteShapeRenderers)
        {
            Color finalColor = s.color;
            finalColor.a = GetFinalAlpha(finalColor);
            _finalColors.Add(finalColor);

            Color initialColor = s.color;
            initialColor.a = GetInitialAlpha(initialColor);
            _initialColors.Add(initialColor);
        }


        if (!ShouldResetBaseColors())
		{
			// Keeps the first totalCount entries and drops the rest. For example, 4 components
			// enabled a second time leave 8 entries, trimmed back to the first 4.
			int totalCount = _tk2dBaseSprites.Length + _spriteRenderers.Length + _meshFilters.Length + _textMeshes.Length + _textMeshesPro.Length + _textMeshesProUGUI.Length + _texts.Length + _images.Length + _spriteShapeRenderers.Length;

			if (_initialColors.Count > totalCount)
			{
				_initialColors.RemoveRange(totalCount, _initialColors.Count - totalCount);
			}

			if (_finalColors.Count > totalCount)
			{
				_finalColors.RemoveRange(totalCount, _finalColors.Count - totalCount);
			}
		}
		// Applies the start colors at once, so nothing shows its pre-fade color during the wait.
		UpdateColors(0);
	}

	/// <summary>
	/// The types listed here recapture colors on every enable; FADE_IN, FADE_OUT and
	/// FADE_IN_ALPHA_ONE reuse their first capture.
	/// </summary>
	bool ShouldResetBaseColors()
	{
		switch (_fadeType)
		{
			case FadeType.FADE_FROM_VALUE_TO_VALUE:
				return true;

			case FadeType.FADE_IN_ZERO_TO_ONE:
				return true;

			case FadeType.FADE_OUT_ONE_TO_ZERO:
				return true;

			case FadeType.FADE_TO_ALPHA_VALUE:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Alpha pairs per type, from start to end: FADE_IN 0 to current; FADE_OUT current to 0;
	/// FADE_IN_ALPHA_ONE current to 1; FADE_IN_ZERO_TO_ONE 0 to 1; FADE_OUT_ONE_TO_ZERO 1 to 0;
	/// FADE_TO_ALPHA_VALUE current to _optionalValue; FADE_FROM_VALUE_TO_VALUE _optionalStartValue
	/// to _optionalValue.
	/// </summary>
	float GetInitialAlpha(Color baseColor)
	{
		switch (_fadeType)
		{

			case FadeType.FADE_IN:
				return 0;

			case FadeType.FADE_OUT_ONE_TO_ZERO:
				return 1;

			case FadeType.FADE_IN_ZERO_TO_ONE:
                return 0;
            case FadeType.FADE_FROM_VALUE_TO_VALUE:
                return _optionalStartValue;
        }
        //this applies to FADE_OUT, FADE_IN_ALPHA_ONE, FADE_TO_ALPHA_VALUE
        return baseColor.a;
	}

	float GetFinalAlpha(Color baseColor)
	{
		switch (_fadeType)
		{
			case FadeType.FADE_OUT:
				return 0;


			case FadeType.FADE_OUT_ONE_TO_ZERO:
				return 0;

			case FadeType.FADE_IN_ALPHA_ONE:
				return 1;

			case FadeType.FADE_IN_ZERO_TO_ONE:

				return 1;

			case FadeType.FADE_TO_ALPHA_VALUE:
                return _optionalValue;

			case FadeType.FADE_FROM_VALUE_TO_VALUE:
				return _optionalValue;
		}

		//this applies to FADE_IN
		return baseColor.a;
	}

    /// <summary>
    /// Applies the start colors again on the first frame the component runs.
    /// </summary>
    void Start()
    {
        UpdateColors(0);
    }

	float _startTime;
	float _endTime;

    protected virtual void LateUpdate()
    {
		if(!isActive)
        {
            return;
        }

        float timer = GameUtil.GetCurrentTime(_timeMode);
		
		if (timer < _endTime)
		{
			// With no fade time, the final colors are applied on every frame before _endTime,
			// including the wait before _startTime.
			if (_fadeTime <= 0)
			{
				UpdateColors(1.0f);
			}
			else
			{
				// Example: _startTime 10.5, _fadeTime 1 and timer 11 give 0.5. Before _startTime
				// the factor stays 0.
				float lerpValue = timer > _startTime ? (timer - _startTime) / _fadeTime : 0;
				UpdateColors(lerpValue);
			}
		}
		else
		{
			// Past _endTime the final colors are applied exactly before the sequence ends, so a
			// large frame step can't leave the fade short of 1.
			float lerpValue = 1;
			UpdateColors(lerpValue);

			EndSequence();
		}
    }

	/// <summary>
	/// Walks the arrays in the same order OnEnable filled the color lists, sharing index i, so both
	/// must change together. lerpValue 0 gives the start colors and 1 gives the end colors.
	/// </summary>
	private void UpdateColors(float lerpValue)
	{
		int i = 0;

		foreach (tk2dBaseSprite spr in _tk2dBaseSprites)
		{
			spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}

		foreach (SpriteRenderer spr in _spriteRenderers)
		{
			spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}

		foreach (MeshFilter spr in _meshFilters)
		{
			Color32 c = Color.Lerp(_initialColors[i], _finalColors[i], lerpValue);
			// Writes to sharedMesh. Each vertex keeps its own RGB when _onlyControlAlpha is set.
			Mesh mesh = spr.sharedMesh;

			if (mesh != null)
			{
				Vector3[] vertices = mesh.vertices;
				Color32[] newColors = new Color32[vertices.Length];
				for (int v = 0; v < vertices.Length; v++)
					newColors[v] = RestrictColorChange(mesh.colors32[v], c);
				mesh.colors32 = newColors;
			}
			++i;
		}

		foreach (TextMesh spr in _textMeshes)
		{
			spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}

		foreach (TextMeshPro spr in _textMeshesPro)
		{
			spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}
        foreach (TextMeshProUGUI spr in _textMeshesProUGUI)
        {
            spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
            ++i;
        }

        foreach (Text spr in _texts)
		{
			spr.canvasRenderer.SetColor(Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}

		foreach (Image spr in _images)
		{
			spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}

		foreach (SpriteShapeRenderer spr in _spriteShapeRenderers)
		{
			spr.color = RestrictColorChange(spr.color, Color.Lerp(_initialColors[i], _finalColors[i], lerpValue));
			++i;
		}

        // Reaching 1 switches off every object in _disableWhenDone. This includes the restore in
        // OnDisable for FADE_IN.
        if (lerpValue >= 1.0f)
        {
            if (_disableWhenDone != null)
            {
                foreach (GameObject go in _disableWhenDone)
                {
                    go.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Example with _onlyControlAlpha: base (1, 0, 0, 1) and new (0, 1, 0, 0.4) give (1, 0, 0,
    /// 0.4).
    /// </summary>
    private Color RestrictColorChange(Color baseColor, Color newColor)
    {
        if(_onlyControlAlpha)
        {
            return new Color(baseColor.r, baseColor.g, baseColor.b, newColor.a);
        }
        else
        {
            return newColor;
        }
    }

    void OnDisable()
    {
        // With _restoreOnDisable, FADE_IN snaps to its end colors and every other type goes back
        // to its start colors.
        if (_restoreOnDisable)
        {
            if (_fadeType == FadeType.FADE_IN)
            {
                UpdateColors(1);
            }
            else
            {
                UpdateColors(0);
            }
        }

		// Objects in _disableWhenDone are switched off when _disableGameObjectsOnDisable is set,
		// whether or not the fade finished.
		if(_disableGameObjectsOnDisable)
		{
			if (_disableWhenDone != null)
			{
				foreach (GameObject go in _disableWhenDone)
				{
					go.SetActive(false);
				}
			}
		}
    }
}
