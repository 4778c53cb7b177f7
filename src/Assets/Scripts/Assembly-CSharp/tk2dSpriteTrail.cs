/*
 * Leaves a fading afterimage of a tk2dSprite by copying its current frame at a fixed interval. The
 * copies live under a shared container and come from a pool. Each frame Update fades the active
 * copies along a colour ramp. Once a copy's fade is done it is hidden and pushed onto a stack, and
 * SpawnTrailSprite later reuses it before building new objects. OnDisable returns every active
 * copy to the pool. Nothing runs until Start finds a Rigidbody2D in the trailed sprite's parents.
 */
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteTrail : MonoBehaviour
{
	/// <summary>
	/// Pairs one trail copy with the time since it was spawned or reused.
	/// </summary>
	private class TrailSprite
	{
		public tk2dSprite sprite;

		public float fadeTimer;

		public TrailSprite(tk2dSprite aSprite)
		{
			sprite = aSprite;
			fadeTimer = 0f;
		}
	}

	public tk2dSprite _trailedSprite;

	public float _fadeTime = 1f;

	public float _spawnRate = 0.2f;

	public Color _startColor = new Color(1f, 1f, 1f, 0.5f);

	public Color _endColor = new Color(1f, 1f, 1f, 0f);

	private float _spawnTimer;

	private List<TrailSprite> _activeTrailSprites = new List<TrailSprite>();

	private Stack<TrailSprite> _inactiveTrailSprites = new Stack<TrailSprite>();

	private Rigidbody2D _trailedRigibody;

	private GameObject _trailContainer;

	private void Start()
	{
		_trailedRigibody = _trailedSprite.GetComponentInParent<Rigidbody2D>();
	}

	private void Update()
	{
		if (_trailedRigibody == null)
		{
			return;
		}
		foreach (TrailSprite activeTrailSprite in _activeTrailSprites)
		{
			activeTrailSprite.fadeTimer += Time.deltaTime;
			// The colour goes from _startColor to _endColor as the timer moves from zero to
			// _fadeTime.
			activeTrailSprite.sprite.color = Color.Lerp(_startColor, _endColor, activeTrailSprite.fadeTimer / _fadeTime);
			if (activeTrailSprite.fadeTimer > _fadeTime)
			{
				_inactiveTrailSprites.Push(activeTrailSprite);
				activeTrailSprite.sprite.gameObject.SetActive(value: false);
			}
		}
		// Finished copies are removed after the loop, because the list can't change during
		// foreach. They are matched by their deactivated objects.
		_activeTrailSprites.RemoveAll((TrailSprite p) => !p.sprite.gameObject.activeSelf);
		_spawnTimer += Time.deltaTime;
		// Subtracting the interval instead of resetting keeps the leftover time. At most one copy
		// spawns per frame.
		if (_spawnTimer > _spawnRate)
		{
			SpawnTrailSprite();
			_spawnTimer -= _spawnRate;
		}
	}

	private void OnDisable()
	{
		foreach (TrailSprite activeTrailSprite in _activeTrailSprites)
		{
			_inactiveTrailSprites.Push(activeTrailSprite);
			// Copies whose sprite compares equal to null, such as destroyed ones, are still pooled
			// but not touched.
			if (activeTrailSprite.sprite != null)
			{
				activeTrailSprite.sprite.gameObject.SetActive(value: false);
			}
		}
		_activeTrailSprites.Clear();
	}

	private void SpawnTrailSprite()
	{
		if (_trailContainer == null)
		{
			_trailContainer = new GameObject();
			_trailContainer.name = base.gameObject.name + "TrailContainer";
			// The container is parented to the rigidbody's parent, not the rigidbody, so copies
			// stay where they were dropped.
			_trailContainer.transform.parent = _trailedRigibody.transform.parent;
		}
		TrailSprite trailSprite;
		if (_inactiveTrailSprites.Count > 0)
		{
			trailSprite = _inactiveTrailSprites.Pop();
			trailSprite.fadeTimer = 0f;
			trailSprite.sprite.gameObject.SetActive(value: true);
		}
		else
		{
			trailSprite = new TrailSprite(new GameObject
			{
				name = "TrailSprite",
				gameObject = 
				{
					transform = 
					{
						parent = _trailContainer.transform
					}
				}
			}.AddComponent<tk2dSprite>());
		}
		trailSprite.sprite.Collection = _trailedSprite.Collection;
		trailSprite.sprite.spriteId = _trailedSprite.spriteId;
		trailSprite.sprite.color = _startColor;
		trailSprite.sprite.FlipX = _trailedSprite.FlipX;
		// Sorting one below the source draws the copy behind it.
		trailSprite.sprite.SortingOrder = _trailedSprite.SortingOrder - 1;
		trailSprite.sprite.CachedRenderer.sortingLayerID = _trailedSprite.CachedRenderer.sortingLayerID;
		trailSprite.sprite.gameObject.transform.position = _trailedSprite.transform.position;
		_activeTrailSprites.Add(trailSprite);
	}
}
