/*
 * Plays a portal barrier effect and sways a set of trees. BarrierAppear steps a progress value
 * from 0 toward 1 and samples curves each frame to set the barrier material's cutout offset and
 * cutoff, the light beams' alpha and the trees' sway goal. Update eases the sway angle toward that
 * goal and pushes angle and speed into every tree. EndPortal stops the coroutine and settles the
 * trees.
 */
using System.Collections;
using UnityEngine;

public class FX_DeathPortalEffects : MonoBehaviour
{
	public Material _portalBarrierMaterial;
	public SpriteRenderer[] _barrierArray;

	public AnimationCurve _xCurve;
	public AnimationCurve _yCurve;
	public AnimationCurve _cutoffCurve;

	public SpriteRenderer[] _bakedLightBeams;
	public AnimationCurve _bakedLightBeamsOpacity;

	public FX_VegetationSwayRotate[] _swayingTrees;
	public AnimationCurve _swayingTreesDegreeGoalCurve;

	float _degrees;
	float _degreeGoal;
	public float _degreeGoalLerpSpeed;

	public float _xRate;
	public float _yRate;

	public float _barrierAppearSpeed;

	float _swaySpeed;

	void Update()
	{
		_degrees = Mathf.Lerp( _degrees, _degreeGoal, _degreeGoalLerpSpeed * Time.deltaTime );

		foreach ( FX_VegetationSwayRotate t in _swayingTrees )
		{
			t.swayDegrees = _degrees;
			t.swaySpeed = _swaySpeed;
		}
	}

	public IEnumerator BarrierAppear()
	{
		float t = 0;

		while ( t < 1 )
		{
			// The tiling part (xy) is read back so it is kept, and only the offset part (zw) is
			// driven by the curves.
			Vector4 vec = _portalBarrierMaterial.GetVector( "_CutoutTex_ST" );

			//scale offset			
			_portalBarrierMaterial.SetVector( "_CutoutTex_ST", new Vector4( vec.x, vec.y, _xCurve.Evaluate( t ) * _xRate, _yCurve.Evaluate( t ) * _yRate ) );
			_portalBarrierMaterial.SetFloat( "_Cutoff", _cutoffCurve.Evaluate( t ) );

			foreach ( SpriteRenderer r in _bakedLightBeams )
			{
				Color c = r.color;
				c.a = _bakedLightBeamsOpacity.Evaluate( t );
				r.color = c;
			}
			_degreeGoal = _swayingTreesDegreeGoalCurve.Evaluate( t );

			// Progress advances by a fixed step per frame, not per second, so a speed of 0.02
			// finishes in 50 frames at any frame rate.
			t += _barrierAppearSpeed;
			yield return null;
		}
	}

	public void StartBarrierAppear()
	{
		StartCoroutine( BarrierAppear() );
	}

	public void SetTreeSwayDegreeGoal( float goal )
	{
		_degreeGoal = goal;
	}

	public void SetTreeSwaySpeed( float speed )
	{
		_swaySpeed = speed;
	}

	public void EndPortal()
	{
		StopAllCoroutines();
		SetTreeSwayDegreeGoal( 0 );
		SetTreeSwaySpeed( 15 );
	}
}
