/*
 * Hands out a one-time reward when SpawnReward is called with the collecting player's transform.
 * The reward can be a batch of items dropped through an ItemSpawner on the resource object, a
 * burst of glim particles pushed outward and given the player to seek, or both. Each reward kind
 * has its own collected flag, so repeated calls give nothing until a flag is cleared through its
 * public property.
 */
using UnityEngine;

public class CollectibleRewardSpawner : MonoBehaviour
{
	[System.Serializable]
	public class GlimCollect
	{
		public GlimCollectParticle glimParticles;
		public float glimBurstForce;
		public int nbGlimsToSpawn;
		public int nbOfGlimPerParticle = 10; // nbGlimsToSpawn / nbOfGlimPerParticle = nbPartToSpawn
	}
	[System.Serializable]
	public struct ResourceSpawn
	{
		public int nbItemsToSpawn;
		public ItemData itemData;
		public GameObject resourceObj; // should have ItemSpawner component
		public SpriteRenderer resourceSprite;
	}

	public GlimCollect _glimCollect;

	public bool _collectGlims = true;
	public bool _spawnResource;
	public ResourceSpawn _resourceSpawn;

	bool _glimCollected;
	public bool GlimCollected { get { return _glimCollected; } set { _glimCollected = value; } }
	protected bool _resourceCollected;
	public bool resourceCollected { get { return _resourceCollected; } set { _resourceCollected = value; } }

	protected ItemSpawner _itemSpawner;

	public void Start()
	{
		// Shows the item's sprite on the placeholder renderer until the resource is collected.
		if (_resourceSpawn.resourceSprite != null && _resourceSpawn.itemData != null)
		{
			_resourceSpawn.resourceSprite.sprite = _resourceSpawn.itemData.sprite;
		}
	}

	public void SpawnReward(Transform collectingPlayer)
	{
		if (_spawnResource && !_resourceCollected)
		{
			_resourceCollected = true;
			CollectResource();
		}

		if (_collectGlims && !_glimCollected)
		{
			_glimCollected = true;
			CollectGlims(collectingPlayer);
		}
	}

	protected virtual void CollectGlims(Transform playerPos)
	{
		// Rounds up so leftover glims still get a particle: 25 glims at 10 per particle gives
		// ceil(2.5) = 3 particles, each told it carries 10.
		int nbParticles = Mathf.CeilToInt(((float)_glimCollect.nbGlimsToSpawn / (float)_glimCollect.nbOfGlimPerParticle));

		for (int i = 0; i < nbParticles; i++)
		{
			var particle = Instantiate(_glimCollect.glimParticles, new Vector3(transform.position.x, transform.position.y, 0), Quaternion.identity);
			particle.rb = particle.GetComponent<Rigidbody2D>();
			particle.seekDelay = Random.Range(.2f, 1f);

			particle.nbGlimPerParticle = _glimCollect.nbOfGlimPerParticle;

			float glimForce = _glimCollect.glimBurstForce;
			// Each axis gets an independent random push in [-glimBurstForce, glimBurstForce].
			particle.rb.AddForce(new Vector2(Random.Range(-glimForce, glimForce), Random.Range(-glimForce, glimForce)));
			particle.playerPos = playerPos;
		}
	}

	public void CollectResource()
	{
		_resourceSpawn.resourceObj.GetComponent<ItemSpawner>().SpawnMultiple(_resourceSpawn.itemData, _resourceSpawn.nbItemsToSpawn);
		if (_resourceSpawn.resourceSprite != null)
		{
			// Hides the placeholder once the real items have been spawned.
			_resourceSpawn.resourceSprite.enabled = false;
		}
	}
}
