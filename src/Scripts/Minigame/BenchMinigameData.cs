/*
 * Stores the bench minigame's tuning: weighted cutting patterns, the plank sprite and speed, and
 * accuracy breakpoints mapped to rewards. FindCuttingPattern picks one entry at random by weight
 * and stores its CuttingPattern in pattern, which every texture builder reads, so it must run
 * before anything can be drawn. CreatePatternTexture rasterizes the base curve and both bound
 * curves as fading 4-pixel bands over a plain or textured background. The two sprite properties
 * wrap that texture at the plank sprite's size, and QueryYieldItemCreator turns a final accuracy
 * into a reward.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BenchMinigameData", menuName = "Cylevo/Minigame/BenchMinigameData")]
public class BenchMinigameData : ScriptableObject
{
	[System.Serializable]
	public class CuttingPattern
	{

		public AnimationCurve baseCurve;
		public AnimationCurve upperBoundCurve;
		public AnimationCurve lowerBoundCurve;

		/// <summary>
		/// Builds new curves from the source keys, so editing this copy leaves the source pattern's
		/// curves untouched; a curve whose keys are null stays unset here.
		/// </summary>
		public CuttingPattern(CuttingPattern pattern)
		{
			if (pattern.baseCurve.keys != null)
				baseCurve = new AnimationCurve(pattern.baseCurve.keys);

			if (pattern.upperBoundCurve.keys != null)
				upperBoundCurve = new AnimationCurve(pattern.upperBoundCurve.keys);

			if (pattern.lowerBoundCurve.keys != null)
				lowerBoundCurve = new AnimationCurve(pattern.lowerBoundCurve.keys);
		}
	}

	[System.Serializable]
	public class BenchMinigameEntry
	{
		[Tooltip("Odd represent the chances this entry has to be picked. Can be anything as it is relative to the other odds. Only one will be picked.")]
		public float odd;
		/// <summary>
		/// Derived display value: UpdateValues fills it with this entry's share of all odds, in
		/// percent.
		/// </summary>
		public float percentage;
		public CuttingPattern pattern;
	}

	[HideInInspector]
	public CuttingPattern pattern;
	public List<BenchMinigameEntry> patterns = new List<BenchMinigameEntry>();
	public PlankParameters plankParameters;

	[System.Serializable]
	public struct PlankParameters
	{
		public Sprite sprite;
		public float speed;
		public List<YieldBreakpoint> yields;
	}

	[System.Serializable]
	public struct YieldBreakpoint
	{
		[Range(0f,1f)]
		public float accuracy;
		public ItemCreator reward;
	}

	Sprite _cuttingPatternSprite;
	Sprite _cuttingBoundsSprite;

	private Color TextureBaseCurveColor = Color.yellow;

	private static Color TextureBoundCurveColor = Color.clear;

	public Sprite cuttingPatternSprite
	{
		get
		{
            // Outside play mode the last built sprite is returned; in play mode every read builds
            // a new texture and sprite.
            if (Application.isPlaying)
            {
                Texture2D tex = CreatePatternOverlayTexture();
                // The sprite matches the plank sprite's size, centre pivot and pixels per unit so
                // the overlay lines up with the plank.
                var rect = new Rect(0, 0, plankParameters.sprite.texture.width, plankParameters.sprite.texture.height);
                _cuttingPatternSprite = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), plankParameters.sprite.pixelsPerUnit);
            }

            return _cuttingPatternSprite;
		}
	}

	public Sprite cuttingBoundsSprite
	{
		get
		{
            if (Application.isPlaying)
            {
                // Draws only the bound curves: clear background, with the base curve band painted
                // clear over anything it overlaps.
                Texture2D tex = CreatePatternTexture(plankParameters.sprite.texture.width, plankParameters.sprite.texture.height, null, Color.clear, TextureBoundCurveColor, Color.clear);
                var rect = new Rect(0, 0, plankParameters.sprite.texture.width, plankParameters.sprite.texture.height);
                _cuttingBoundsSprite = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), plankParameters.sprite.pixelsPerUnit);
            }
            return _cuttingBoundsSprite;
		}
	}
    
    public void FindCuttingPattern()
    {
        // Weighted pick: with odds 1 and 3 (total 4) and a roll of 2.5, the first entry fails (1 <
        // 2.5) and leaves 1.5, which the second entry's 3 covers, so it is chosen. An empty list
        // leaves pattern null.
        pattern = null;
        float total = 0f;

        for (int i = 0; i < patterns.Count; i++)
        {
            total += patterns[i].odd;
        }

        float chance = UnityEngine.Random.value * total;

        for (int i = 0; i < patterns.Count; i++)
        {
            if (patterns[i].odd >= chance)
            {
                pattern = patterns[i].pattern;
                return;
            }
            chance -= patterns[i].odd;
        }
    }

    private void UpdateValues()
	{
		float total = 0f;

		for (int i = 0; i < patterns.Count; i++)
		{
			total += patterns[i].odd;
		}

		for (int i = 0; i < patterns.Count; i++)
		{
			// Example: odds 1 and 3 give 25 and 75.
			patterns[i].percentage = ((patterns[i].odd/total)*100f);
		}
	}

    public List<ItemData> QueryYieldTable(float accuracy)
    {
        ItemCreator itemCreator = QueryYieldItemCreator(accuracy);

        return itemCreator.GetItemDatas();
    }

    public ItemCreator QueryYieldItemCreator(float accuracy)
    {
        // Picks the breakpoint with the highest accuracy strictly below the given one, whatever
        // the list order, falling back to the first entry when none is below. With breakpoints 0,
        // 0.5 and 0.8, an accuracy of 0.8 yields the 0.5 reward and 0 yields yields[0]. yields
        // must not be empty.
        YieldBreakpoint sendRes = plankParameters.yields[0];
        float lastAccuracy = -1;

        foreach (YieldBreakpoint bp in plankParameters.yields)
        {
            if ((bp.accuracy > lastAccuracy) && (bp.accuracy < accuracy))
            {
                sendRes = bp;
                lastAccuracy = bp.accuracy;
            }
        }

        return sendRes.reward;
    }

    public Texture2D CreatePatternOverlayTexture()
    {
        if (plankParameters.sprite == null)
        {
            // Without a plank sprite there is no size to draw at, so no texture is made.
            return null;
        }
       
        return CreatePatternOverlayTexture(plankParameters.sprite.texture.width, plankParameters.sprite.texture.height);
    }

    public Texture2D CreatePatternOverlayTexture(int width, int height)
	{
		return CreatePatternTexture(width, height, Color.clear);
	}

	public Texture2D CreatePatternTexture(int width, int height, Color backgroundColor)
	{
		return CreatePatternTexture(width, height, null, backgroundColor);
	}

	public Texture2D CreatePatternTexture(int width, int height, Texture2D background)
	{
		return CreatePatternTexture(width, height, background, Color.clear);
	}

	public Texture2D CreatePatternTexture(int width, int height, Texture2D background, Color backgroundColor)
	{
		return CreatePatternTexture(width, height, background, backgroundColor, TextureBoundCurveColor, TextureBaseCurveColor);
	}

	public Texture2D CreatePatternTexture(int width, int height, Texture2D background, Color backgroundColor, Color boundsColor, Color baseColor)
	{

		Texture2D result = new Texture2D(width, height);
		// If pattern or any of its curves is missing, the texture is returned as created, with
		// nothing drawn and Apply not called.
		if (pattern != null && pattern.baseCurve != null && pattern.lowerBoundCurve != null && pattern.upperBoundCurve != null)
		{
			for (int x = 0; x < result.width; x++)
			{
				// Curves map the column's 0..1 position to a 0..1 height; in a 100-pixel-tall
				// texture a base value of 0.5 lands on row 50.
				int pointBase = Mathf.RoundToInt(pattern.baseCurve.Evaluate((float)x / (float)result.width) * result.height);
				int pointLower = Mathf.RoundToInt(pattern.lowerBoundCurve.Evaluate((float)x / (float)result.width) * result.height);
				int pointUpper = Mathf.RoundToInt(pattern.upperBoundCurve.Evaluate((float)x / (float)result.width) * result.height);

				float textureX = (float)x / (float)result.width;

				for (int y = 0; y < result.height; y++)
				{

					float textureY = (float)y / (float)result.height;
					Color color = backgroundColor;

					if (background != null)
					{
						Color texCol = background.GetPixelBilinear (textureX, textureY);
						float alpha = backgroundColor.a;

						// backgroundColor acts as a tint over the background texture, weighted by
						// its own alpha: alpha 0 shows only the texture, alpha 1 only the tint.
						color = (backgroundColor * alpha) + (texCol * (1f - alpha));
					}

					int curveThickness = 4;
					int absBase = Mathf.Abs(y - pointBase);
					int absLower = Mathf.Abs(y - pointLower);
					int absUpper = Mathf.Abs(y - pointUpper);

					// Within 4 rows of a curve the pixel is replaced, not blended, by the curve
					// colour with alpha fading linearly: 2 rows from the curve gives alpha times
					// 2/4. Checks run lower, upper, then base, so the base curve wins where bands
					// overlap.
					if (absLower <= curveThickness)
						color = new Color(boundsColor.r, boundsColor.g, boundsColor.b, boundsColor.a * (float)(curveThickness - absLower) / (float)curveThickness);

					if (absUpper <= curveThickness)
						color = new Color(boundsColor.r, boundsColor.g, boundsColor.b, boundsColor.a * (float)(curveThickness - absUpper) / (float)curveThickness);

					if (absBase <= curveThickness)
						color = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a * (float)(curveThickness - absBase) / (float)curveThickness);

					result.SetPixel(x, y, color);
				}
			}
			// Apply uploads the SetPixel changes so the texture shows them.
			result.Apply();
		}

		return result;
	}
}
