/*
 * Scrolls a wind material. The current wind eases toward goal values, is added to running offsets
 * each frame, and the offsets go to the material's _ScrollVector.
 */
using UnityEngine;
using UnityEngine.Playables;

public class FX_SeaMistWindController : MonoBehaviour
{
	public Material _windMaterial;

	public float _windChangeLerpFactor;
	public float _windGoalX;
	public float _windGoalY;
	public float _windX;
	public float _windY;
	float _xOffset, _yOffset;

    // Update is called once per frame
    void Update()
    {
		_windX = Mathf.Lerp(_windX, _windGoalX, Time.deltaTime * _windChangeLerpFactor);
		_windY = Mathf.Lerp(_windY, _windGoalY, Time.deltaTime * _windChangeLerpFactor);

		// Offsets grow by the wind value per frame, not per second, and wrap at 5000 so they stay
		// bounded.
		_xOffset = Mathf.Repeat(_xOffset + _windX, 5000f);
		_yOffset = Mathf.Repeat(_yOffset + _windY, 5000f);
		var scrollVec = new Vector4(_xOffset, _yOffset, 0, 0);

		_windMaterial.SetVector("_ScrollVector", scrollVec);
	}

	public void SetWindGoalX(float windVal)
	{
		_windGoalX = windVal;
	}

	public void SetWindGoalY(float windVal)
	{
		_windGoalY = windVal;
	}

	public void SetWindLerpFactor(float lerpVal)
	{
		_windChangeLerpFactor = lerpVal;
	}
}
