/*
 * Eases a sprite's alpha toward _goal every frame and can switch the renderer off once it is
 * nearly transparent. SetGoal, SetLerpSpeed and SetAlpha retarget the fade or jump to a value, and
 * SetAlpha needs Start to have cached the renderer first.
 */
using UnityEngine;
using System.Collections;

public class FX_AlphaLerpToGoal : MonoBehaviour
{
	public float _goal;
	public float _lerpSpeed;
	SpriteRenderer _sr;

	public bool _disableRendererWhenAlphaIsZero;
	// Use this for initialization
	void Start()
	{
		_sr = GetComponent<SpriteRenderer>();
	}

	// Update is called once per frame
	void Update()
	{
		Color c = _sr.color;
		// Moves lerpSpeed*deltaTime of the remaining gap each frame, e.g. 5*0.02 = 10%, so the
		// goal is approached ever more slowly.
		c.a = Mathf.Lerp( c.a, _goal, _lerpSpeed * Time.deltaTime );
		_sr.color = c;

		if ( _disableRendererWhenAlphaIsZero )
		{
			if ( c.a < 0.001f )
			{
				if ( _sr.enabled )
				{
					_sr.enabled = false;
				}
			}
			else
			{
				if ( !_sr.enabled )
				{
					_sr.enabled = true;
				}
			}
		}
	}

	public void SetGoal( float goal )
	{
		_goal = goal;
	}

	public void SetAlpha( float a )
	{
		Color c = _sr.color;
		c.a = a;
		_sr.color = c;
	}

	public void SetLerpSpeed( float speed )
	{
		_lerpSpeed = speed;
	}

	IEnumerator DisableAfterDelay( float time )
	{
		yield return new WaitForSeconds( time );
		gameObject.SetActive( false );
	}
}
