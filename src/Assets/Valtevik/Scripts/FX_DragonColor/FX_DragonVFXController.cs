/*
 * Eases _glowLevel toward _glowGoal every frame; SetGlowGoal starts a smooth change, while
 * SetGlowLevel jumps instantly.
 */
using UnityEngine;

public class FX_DragonVFXController : MonoBehaviour
{ 
	public float _glowLevel;
	public float _glowGoal;
	public float _glowLerpSpeed;


	// Update is called once per frame
	void Update()
	{
		_glowLevel = Mathf.Lerp(_glowLevel, _glowGoal, _glowLerpSpeed * Time.deltaTime);
	}

	public void SetGlowGoal(float goal)
	{
		_glowGoal = goal;
	}
	public void SetGlowLevel(float level)
	{
		_glowLevel = level;
	}
}
