/*
 * Recolors renderers through a 3D color lookup texture built from a list of from/to color swaps.
 * GenerateSwapLut samples an RGB cube and, for each sample, finds the nearest swaps by hue
 * distance, with saturation added as an option. It blends their target colors after applying the
 * hue, saturation and brightness settings and keeps the sample's own brightness. The lookup is
 * handed to renderers through a MaterialPropertyBlock together with a scale and offset.
 * ParseImageForColor adds swaps for the most frequent colors of a texture, and OnValidate checks
 * tags and unique palette names before rebuilding the lookup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ColorSwap
{
	public int id;
	public Color fromColor;
	public Color toColor;

	public ColorSwap(Color aFromColor, Color aToColor)
	{
		fromColor = aFromColor;
		toColor = aToColor;
	}
}

[DisallowMultipleComponent]
public class PaletteSwap : MonoBehaviour
{
	public bool _disableColorGradients;

	public List<ColorSwap> _paletteSwaps = new List<ColorSwap>();
	public float _hiddenHShift;
	[HideInInspector]
	public float _hShift;
	[HideInInspector]
	public Texture3D _converted3DLut;
	public bool _useSaturationAsColorSeparator;
	public string _paletteSwapLabel = "Default";
	[Range(8, 32)]
	public int _lutDimension = 16;
	public float _hiddenSaturation = 0.5f;
	public float _hiddenBrightness = 1.0f;

	[HideInInspector]
	public float _saturation = 0.5f;
	[HideInInspector]
	public float _brightness = 1.0f;

	[Range(0, 1)]
	public float _staturationDifferenceWeight = 0.2f;
	public List<Renderer> _swappedRenderers = new List<Renderer>();

	public float _colorHueStep = 15f;
	public float _colorSaturationStep = 20f;
	public int _minNbPixels = 20;

	private MaterialPropertyBlock _propertyBlock;

	/// <summary>
	/// Returns false for the labels "Stella" and "Cat" unless the GameObject has the matching name;
	/// every other label passes.
	/// </summary>
	private bool ValidateLabel(string str)
	{
		// conditional code for not breaking saves
		if (str == "Stella" && gameObject.name != "StellaPalette")
		{
			return false;
		}

		if (str == "Cat" && gameObject.name != "PaletteCat")
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The group string is joined directly to the name with no separator, so group "Town" and
	/// object "Roof" give "TownRoof". GetComponentInParent also finds a group on the object itself.
	/// </summary>
	public static string GetPaletteName(GameObject go)
	{
		PaletteSwapGroup group = go.GetComponentInParent<PaletteSwapGroup>();
		if (group)
		{
			return group._group + go.name;
		}
		else
		{
			return go.name;
		}
	}

	public Color GetModifiedColor(Color color)
	{
		Color.RGBToHSV(color, out var h, out var s, out var v);

		// Hue wraps once in each direction: 0.9 + 0.2 = 1.1 becomes 0.1.
		h += _hShift + _hiddenHShift;
		if (h < 0)
		{
			h++;
		}

		if (h > 1)
		{
			h--;
		}

		// 0.5 leaves saturation unchanged. Lower values scale it toward 0 (0.25 halves it); higher
		// values move it toward 1 (0.75 moves it halfway). The hidden saturation is then applied
		// the same way on top.
		if (_saturation < 0.5f)
		{
			s = Mathf.Lerp(0, s, _saturation * 2);
		}
		else if (_saturation > 0.5f)
		{
			s = Mathf.Lerp(s, 1, (_saturation - 0.5f) * 2);
		}
		if (_hiddenSaturation < 0.5f)
		{
			s = Mathf.Lerp(0, s, _hiddenSaturation * 2);
		}
		else if (_hiddenSaturation > 0.5f)
		{
			s = Mathf.Lerp(s, 1, (_hiddenSaturation - 0.5f) * 2);
		}
		v = Mathf.Clamp01(v * _brightness * _hiddenBrightness);

		Color finalColor = Color.HSVToRGB(h, s, v);
		finalColor.a = color.a;

		return finalColor;
	}

	public void OnValidate()
	{
		// On an inactive object the lookup is rebuilt but not pushed to renderers, and the tag and
		// name checks are skipped.
		if (!gameObject.activeInHierarchy)
		{
			if (_paletteSwaps.Count >= 1)
			{
				GenerateSwapLut(false);
			}

			return;
		}

		// An object without its own renderer drives other renderers and must carry the Palette
		// tag; an object with a renderer recolors only itself.
		bool hasNoRenderer = GetComponent<Renderer>() == null;
		if (hasNoRenderer && gameObject.tag != "Palette")
		{
			Debug.LogError(gameObject.name + " tag should be Palette", gameObject);
		}
		else if (!hasNoRenderer && gameObject.tag == "Palette")
		{
			Debug.LogError(gameObject.name + " tag should not be Palette", gameObject);
		}

		if (hasNoRenderer)
		{
			GameObject[] objects = GameObject.FindGameObjectsWithTag("Palette");

			if (!objects.Contains(gameObject))
			{
				return;
			}

			// Check if there are other objects with the same name
			for (int i = 0; i < objects.Length; i++)
			{
				if (objects[i] != gameObject && GetPaletteName(objects[i]) == GetPaletteName(gameObject))
				{
					Debug.LogWarning("Two Palette use the same name: " + GetPaletteName(gameObject), gameObject);
					return;
				}
			}

			// Search for validity of the _swappedRenderers
			for (int i = 0; i < _swappedRenderers.Count; i++)
			{
				UsePaletteSwap usePalette = _swappedRenderers[i] ? _swappedRenderers[i].GetComponent<UsePaletteSwap>() : null;
				// One renderer whose UsePaletteSwap targets a different palette name empties the
				// whole list.
				if (usePalette && usePalette.GetTargetPaletteSwapName() != GetPaletteName(gameObject))
				{
					_swappedRenderers.Clear();
				}
			}
		}
		else
		{
			_swappedRenderers.Clear();
			_swappedRenderers.Add(GetComponent<Renderer>());
		}

		// Only generate a swap lut if it uses custom swap
		if (_paletteSwaps.Count >= 1)
		{
			GenerateSwapLut();
		}
	}

	public void Start()
	{
		UpdateMaterialPropertyBlock();
	}

	// Set material propertyblock to use the 3DLut
	private void UpdateMaterialPropertyBlock()
	{
		// Falls back to this object's own renderer; a null result is removed by the next step.
		if (_swappedRenderers.Count == 0)
		{
			_swappedRenderers.Add(GetComponent<Renderer>());
		}

		_swappedRenderers.RemoveAll((p) => p == null);

		if (_swappedRenderers.Count == 0)
		{
			return;
		}

		if (_propertyBlock == null)
		{
			_propertyBlock = new MaterialPropertyBlock();
		}

		for (int i = 0; i < _swappedRenderers.Count; i++)
		{
			UpdateMaterialPropertyBlock(_swappedRenderers[i]);
		}
	}

	public void UpdateMaterialPropertyBlock(Renderer renderer)
	{
		if (_converted3DLut == null)
		{
			return;
		}

		if (_propertyBlock == null)
		{
			_propertyBlock = new MaterialPropertyBlock();
		}

		// Reading the existing block first keeps properties already set on the renderer by other
		// code.
		renderer.GetPropertyBlock(_propertyBlock);
		int dimension = _converted3DLut.width;
		// Maps 0..1 colors onto texel centers: for dim 16, scale is 15/16 = 0.9375 and offset 1/32
		// = 0.03125, so 0 samples at 0.03125 and 1 at 0.96875.
		_propertyBlock.SetFloat("_LutScale", (dimension - 1) / (1.0f * dimension));
		_propertyBlock.SetFloat("_LutOffset", 1.0f / (2.0f * dimension));
		_propertyBlock.SetTexture("_LutTex", _converted3DLut);

		renderer.SetPropertyBlock(_propertyBlock);
	}

	// Generate the Texture3D from the colors use to swap the sprites
	public void GenerateSwapLut(bool updateMaterialPropertyBlock = true)
	{
		int dim = _lutDimension;
		Color[] pixelList = new Color[dim * dim * dim];
		// Spreads samples so the last index lands on exactly 1: for dim 16 the step is 1/15.
		float scale = 1.0f / (1.0f * dim - 1.0f);

		for (int x = 0; x < dim; x++)
		{
			for (int y = 0; y < dim; y++)
			{
				for (int z = 0; z < dim; z++)
				{
					Color c = new Color(1.0f * x * scale, 1.0f * y * scale, 1.0f * z * scale, 1);
					// The index puts red on the fastest axis and blue on the slowest, matching the
					// x, y, z order Texture3D.SetPixels expects.
					pixelList[x + y * dim + z * dim * dim] = CalculateNewColor(c);
				}
			}
		}

		_converted3DLut = new Texture3D(dim, dim, dim, TextureFormat.ARGB32, false);
		_converted3DLut.SetPixels(pixelList);
		_converted3DLut.Apply();

		if (updateMaterialPropertyBlock)
		{
			UpdateMaterialPropertyBlock();
		}
	}

	// Swap the color using the colors from the editor and interpolate them with their closest neighbours
	private Color CalculateNewColor(Color color)
	{
		float h, s, v;
		Color.RGBToHSV(color, out h, out s, out v);
		float originalBrightness = v;

		// Need to make the color full brightness in order to match color easily
		color = Color.HSVToRGB(h, s, 1.0f);

		// Sort the palette swap depending on the distance
		List<KeyValuePair<Vector2, ColorSwap>> sortedList = GetPaletteSwapCorrespondance(color);

		// Keep the closest color if it don't use custom gradient
		Color modifiedColor = color;
		// GetPaletteSwapCorrespondance returns two entries for a single swap, so this branch takes
		// the closest swap only when gradients are disabled or there are no swaps. With no swaps
		// the sample keeps its own color at full brightness.
		if (_disableColorGradients || sortedList.Count < 2)
		{
			if (sortedList.Count > 0)
			{
				modifiedColor = GetModifiedColor(sortedList[0].Value.toColor);
			}
		}
		else
		{
			KeyValuePair<Vector2, ColorSwap> closestPalette = sortedList[0];
			KeyValuePair<Vector2, ColorSwap> oppositePalette = closestPalette;
			// Find the opposite palette which is not close by angle
			for (int i = 1; i < sortedList.Count; i++)
			{
				KeyValuePair<Vector2, ColorSwap> checkOppositePalette = sortedList[i];
				const float dotThreshold = 0.5f;
				// Picks the nearest swap whose offset points more than 60 degrees away from the
				// closest one (dot below 0.5). If none does, the opposite stays the closest one
				// and lerp becomes 0.
				if (Vector2.Dot(closestPalette.Key.normalized, checkOppositePalette.Key.normalized) < dotThreshold)
				{
					oppositePalette = checkOppositePalette;
					break;
				}
			}

			float totalDiff = (closestPalette.Key - oppositePalette.Key).sqrMagnitude;
			// Ratio of squared lengths: closest offset (0.05, 0) and opposite (-0.15, 0) give
			// 0.0025 / 0.04 = 0.0625.
			float lerp = totalDiff > 0 ? (closestPalette.Key.sqrMagnitude / totalDiff) : 0;
			modifiedColor = Color.Lerp(GetModifiedColor(closestPalette.Value.toColor), GetModifiedColor(oppositePalette.Value.toColor), lerp);

			Color.RGBToHSV(modifiedColor, out h, out s, out v);
		}

		// Restore the previous brightness
		Color.RGBToHSV(modifiedColor, out h, out s, out v);
		// Multiplies the sample's original brightness into the result, so dark inputs stay dark
		// after the swap.
		Color finalColor = Color.HSVToRGB(h, s, originalBrightness * v);
		finalColor.a = modifiedColor.a;

		return finalColor;
	}

	private Texture GetBestTexture()
	{
		// Uses the material's main texture and falls back to the sprite's texture when the
		// material has none.
		Texture texture = GetComponent<Renderer>().sharedMaterial.mainTexture;
		if (texture == null)
		{
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			if (spriteRenderer)
			{
				texture = spriteRenderer.sprite.texture;
			}
		}

		return texture;
	}

	public void ParseImageForColor()
	{
        Texture texture = GetBestTexture();
		ParseImageForColor(texture);
    }

    // Extract all the colors from sprite
    public void ParseImageForColor(Texture baseTexture)
	{
		if (baseTexture == null)
		{
			return;
		}

		Texture2D texture = GameUtil.CreateTempTexture(baseTexture); //get a readable version of texture

		Color[] baseColors = texture.GetPixels();
		Dictionary<Color, int> parsedColors = new Dictionary<Color, int>();

		// Add fromColors from the palette with a high count
		foreach (var p in _paletteSwaps)
		{
			// so that our list doesn't get matched exactly to the "from" colors
			parsedColors.Add(p.fromColor, 1000);
		}

		for (int i = 0; i < texture.width * texture.height; i++)
		{
			var baseColor = baseColors[i];
			// Only fully opaque pixels are counted.
			if (baseColor.a != 1) continue;

			if (!parsedColors.ContainsKey(baseColor))
			{
				parsedColors.Add(baseColor, 1);
			}
			else
			{
				parsedColors[baseColor]++;
			}
		}

		// minDiff needs to be half of the hue weight of the color distance, because it's compared against that
		float minDiff = _colorHueStep * 0.5f / 359f;
		if (_useSaturationAsColorSeparator)
		{
			minDiff = Mathf.Min(minDiff, _colorSaturationStep * 0.5f / 100f);
		}

		// Create swaps for colors that don't exist
		//   0. Order the colors by usage
		//   1. Discard the colors that are too similar if they exist in the list of palette swaps
		foreach (Color color in parsedColors.Keys.OrderByDescending(p => parsedColors[p]).ToList())
		{
			// Colors are sorted by count in descending order, so the first one under the threshold
			// ends the scan.
			if (parsedColors[color] < _minNbPixels)
			{
				// Color is not present enough, ignore the rest
				break;
			}

			ColorSwap closestSwap;
			float difference = FindClosestPaletteSwap(color, out closestSwap);

			if (difference > minDiff)
			{
				Color modifiedColor = MaxColorSV(color, _colorHueStep, _useSaturationAsColorSeparator ? _colorSaturationStep : 0);
				if (_paletteSwaps.Find((p) => p.fromColor == modifiedColor) == null)
				{
					// The new swap maps the quantized color to itself, to be edited later.
					_paletteSwaps.Add(new ColorSwap(modifiedColor, modifiedColor));
				}
			}
		}

		DestroyImmediate(texture);
	}

	// Rudimentary color quantization
	public static Color MaxColorSV(Color color, float colorHueStep, float colorSaturationStep)
	{
		float hue, sat, val;
		Color.RGBToHSV(color, out hue, out sat, out val);

		// A hue step of 15 gives 24 bins: hue 0.1 becomes round(2.4) = 2, so 2/24, about 0.083.
		// With a saturation step of 20, saturation 0.37 becomes round(1.85) = 2, so 2/5 = 0.4. A
		// step of 0 forces saturation to 1, and value is always 1.
		hue = Mathf.RoundToInt(hue * 360f / colorHueStep) / (360f / colorHueStep);
		sat = colorSaturationStep > 0 ? Mathf.RoundToInt(sat * 100 / colorSaturationStep) / (100f / colorSaturationStep) : 1;

		return Color.HSVToRGB(hue, sat, 1.0f);
	}

	private Vector2 CalculateColorDistance(float h1, float h2, float s1, float s2)
	{
		// Doing a simple distance computation won't work because blue is at 255 and red is at 0.. 
		float hueDifference1 = h2 >= h1 ? h2 - h1 : (h2 + 1f) - h1;
		float hueDifference2 = h2 <= h1 ? h2 - h1 : (h2 - 1f) - h1;
		float hueDifference = Mathf.Abs(hueDifference1) < Mathf.Abs(hueDifference2) ? hueDifference1 : hueDifference2;

		float saturation = 0;
		if (_useSaturationAsColorSeparator)
		{
			saturation = (s2 - s1) * _staturationDifferenceWeight;
		}

		return new Vector2(hueDifference, saturation);
	}

	// Find the closest palette
	private float FindClosestPaletteSwap(Color color, out ColorSwap closestPaletteSwap)
	{
		closestPaletteSwap = null;
		// Returned unchanged when the list is empty, which is larger than any minDiff, so the
		// first parsed colors always pass.
		float closestDistance = 1 * 100.0f;

		float h1, s1, v1;
		Color.RGBToHSV(color, out h1, out s1, out v1);

		for (int i = 0; i < _paletteSwaps.Count; i++)
		{
			float h2, s2, v2;
			Color.RGBToHSV(_paletteSwaps[i].fromColor, out h2, out s2, out v2);

			Vector2 distance = CalculateColorDistance(h1, h2, s1, s2);
			if (distance.magnitude < closestDistance)
			{
				closestPaletteSwap = _paletteSwaps[i];
				closestDistance = distance.magnitude;
			}
		}

		return closestDistance;
	}

	private List<KeyValuePair<Vector2, ColorSwap>> GetPaletteSwapCorrespondance(Color color)
	{
		var correspondance = new List<KeyValuePair<Vector2, ColorSwap>>();

		if (_paletteSwaps.Count == 1)
		{
			// A single swap is entered twice with zero offsets so callers always see at least two
			// entries.
			correspondance.Add(new KeyValuePair<Vector2, ColorSwap>(Vector2.zero, _paletteSwaps[0]));
			correspondance.Add(new KeyValuePair<Vector2, ColorSwap>(Vector2.zero, _paletteSwaps[0]));
		}
		else
		{
			float h1, s1, v1;
			Color.RGBToHSV(color, out h1, out s1, out v1);

			for (int i = 0; i < _paletteSwaps.Count; i++)
			{
				float h2, s2, v2;
				Color.RGBToHSV(_paletteSwaps[i].fromColor, out h2, out s2, out v2);

				Vector2 distance = CalculateColorDistance(h1, h2, s1, s2);

				correspondance.Add(new KeyValuePair<Vector2, ColorSwap>(distance, _paletteSwaps[i]));
			}

			// Sort by color similarity
			correspondance.Sort((a, b) => a.Key.sqrMagnitude.CompareTo(b.Key.sqrMagnitude));
		}

		return correspondance;
	}
}
