/*
 * Drives a legacy Animation component. Editor callbacks stop autoplay, cull by renderers, and
 * register the default clip as a legacy clip. At runtime each state's time is set to zero or to a
 * random point in its length, either once at Start or on every enable, and Play starts the default
 * clip.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class SimpleAnimation : MonoBehaviour
{
	public bool RandomizeStartTime;
	public bool ResetOnEnable;

	public WrapMode WrapMode
	{
		// Returns WrapMode.Default when no clip is assigned; the setter has no such check.
		get { return _animation.clip ? _animation.clip.wrapMode : WrapMode.Default; }
		set { _animation.clip.wrapMode = value; }
	}

	[HideInInspector]
	[SerializeField]
	private Animation _animation;

	private void Reset()
	{
		_animation = GetComponent<Animation>();
		_animation.playAutomatically = false;
		_animation.cullingType = AnimationCullingType.BasedOnRenderers;
	}

	private void OnValidate()
	{
		_animation = GetComponent<Animation>();

		if (_animation.clip != null)
		{
			if (_animation.GetClipCount() == 0)
			{
				_animation.AddClip(_animation.clip, _animation.clip.name);
			}

			if (_animation.clip.legacy == false)
			{
				_animation.clip.legacy = true;
			}
		}
	}

	private void OnEnable()
	{
		if (ResetOnEnable)
		{
			Initialize();
		}
	}

	private void Start()
	{
		if (!ResetOnEnable)
		{
			Initialize();
		}
	}

	private void Initialize()
	{
		foreach (AnimationState state in _animation)
		{
			state.time = RandomizeStartTime ? state.length * Random.value : 0.0f;
		}
	}

	public void Play()
	{
		_animation.Play();
	}
}
