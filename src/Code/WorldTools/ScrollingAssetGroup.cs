using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Spawns weighted random assets at the emission location and moves them horizontally. Each asset
/// is destroyed once it is `distance` past the emitter. Can be pre-baked from a seed and offset by
/// a parallax layer.
/// </summary>
public class ScrollingAssetGroup : MonoBehaviour
{
    /// <summary>
    /// Inspector density is per 1000 units. A density of 5 gives 0.005.
    /// </summary>
    private const float DensityScaleFactor = 1000;
    public bool emission = true;

    [System.Serializable]
	public struct EmissionModule
	{
		[Tooltip("When enabled it will not allow the spawner to spawn the same cloud more than once")]
		public bool noDiplicates;
		public bool absolutePosition;
		public Vector3 location;
		[Tooltip("Delay before first emission in seconds")]
		public float delay;
		public bool preBake;
		[Tooltip("A pseudo probability curve. A random x is chosen between 0 and 1 and then the curve is evaluated at that position and clamped between 0-1. 1 being max height, 0 being min height. The more x values with a given y value, the more likely to pick that y value")]
		public AnimationCurve verticalDistribution;
		public float horizontalVelocity;
		public float distance;
		public float height;
		public float density;
		public float densityVariation;
		public float scale;
		public float scaleVariation;
	}

	[System.Serializable]
	public struct AssetTableEntry
	{
		public int odds;
		public GameObject asset;
	}
	public List<AssetTableEntry> _assets;

	public EmissionModule emissionModule;

	[System.Serializable]
	public struct ParallaxModule
	{
		public ParallaxLayer layer;
		[Tooltip("Automatically scale the size of the assets to match the perceived distance of the parallax layer")]
		public bool autoScale;
		[Tooltip("Automatically scale the velocity of the assets to match the perceived distance of the parallax layer")]
		public bool autoScaleVelocity;
		[Tooltip("Automatically scale the density of the assets to match the perceived distance of the parallax layer")]
		public bool autoScaleDensity;
	}
	public bool parallax;
	public ParallaxModule parallaxModule;
	private List<Transform> _activeAssetTransforms = new List<Transform>();
	private Vector2 lastCameraPosition;
	private Vector2 currentParallaxOffset = Vector2.zero; 
	private ParallaxManager _parallaxManager;
	private ParallaxManager.ParallaxDefine _parallaxDefine;

	[System.Serializable]
	public struct MotionModule
	{
		[Tooltip("Modifier emission velocity to simulate the effect of moving in this direction. You should make this the velocity you're moving, not what you want the clouds to move.")]
		public float simulatedRelativeVelocity;
		public bool addBoatVelocity;
	}
	public bool motion;
	public MotionModule motionModule;

	public string _seed;

	private bool firstUpdate = true;
	private int lastPickedAssetIndex = -1;

    private void Start()
    {
		lastCameraPosition = Vector2.zero;
		if(emission && emissionModule.preBake)
        {
			PreBake();
        }
    }

    private void OnEnable()
	{
		// Missing managers turn the parallax and boat-velocity options off for the rest of this
		// instance's life, and they are not turned back on when a manager appears later.
		_parallaxManager = GameUtil.ParallaxManager;
		if (_parallaxManager == null)
		{
			parallax = false;
		}
		else
		{
			foreach (ParallaxManager.ParallaxDefine parallaxDefine in _parallaxManager._parallaxLayers)
			{
				if (parallaxDefine.layer == parallaxModule.layer)
				{
					_parallaxDefine = parallaxDefine;
					break;
				}
			}
			if(_parallaxDefine == null)
			{
				parallax = false;
			}
		}
		if (motion && motionModule.addBoatVelocity)
		{
			if(GameUtil.BoatMovementManager == null)
            {
				motionModule.addBoatVelocity = false;
			}
		}
		// Stops the loops from a previous enable so re-enabling never runs two copies of each
		// coroutine.
		StopAllCoroutines();
		StartCoroutine(EmissionManager());
		StartCoroutine(LifetimeManager());
		StartCoroutine(MovementManager());
	}

	/// <summary>
	/// Example: horizontalVelocity 2, simulated 1, boat 3, parallax 0.5 with velocity auto-scale
	/// gives 2·0.5 − 4·0.5 = −1, which moves assets the other way.
	/// </summary>
	public float ComputeBaseVelocity()
	{
		float result = emissionModule.horizontalVelocity;
		float relVelocity = 0;
		if (motion)
		{
			relVelocity += motionModule.simulatedRelativeVelocity;
			if (motionModule.addBoatVelocity && GameUtil.BoatMovementManager != null)
			{
				relVelocity += GameUtil.BoatMovementManager.currentBoatSpeed;
			}
		}
		if (parallax)
		{
			if (parallaxModule.autoScaleVelocity && _parallaxDefine != null)
			{
                result *= GetParallaxValues().x;
				relVelocity *= GetParallaxValues().x;
			}
		}
		result -= relVelocity;
		return result;
	}

	public float ComputeBaseScale()
	{
		if(!emission)
        {
			return 1;
        }
		float result = emissionModule.scale;
		if (parallax)
		{
			if (parallaxModule.autoScale && _parallaxDefine != null)
			{
                result *= GetParallaxValues().x;
			}
		}
		return result;
	}

	public float ComputeScaleVariation()
    {
		if (!emission)
		{
			return 0;
		}
		float result = emissionModule.scaleVariation;
		if (parallax)
		{
			if (parallaxModule.autoScale && _parallaxDefine != null)
			{
                result *= GetParallaxValues().x;
			}
		}
		return result;
	}

	public float ComputeBaseDensity()
	{
		if (!emission)
		{
			return 0;
		}
		float result = emissionModule.density / DensityScaleFactor;
		if (parallax)
		{
			if (parallaxModule.autoScaleDensity && _parallaxDefine != null)
			{
                // Density scales with the inverse square of the layer factor. A factor of 0.5
                // gives four times the density.
                result *= 1f / Mathf.Pow(GetParallaxValues().x, 2);
			}
		}
		return result;
	}

	public float ComputeDensityVariation()
	{
		if (!emission)
		{
			return 0;
		}
		float result = emissionModule.densityVariation / DensityScaleFactor;
		if (parallax)
		{
			if (parallaxModule.autoScaleDensity && _parallaxDefine != null)
			{
                result *= 1f / Mathf.Pow(GetParallaxValues().x, 2);
			}
		}
		return result;
	}

	/// <summary>
	/// Seeds Random from _seed, so the same seed bakes the same layout. An empty seed makes and
	/// stores a new one. The global Random state is saved and restored so other systems are not
	/// affected.
	/// </summary>
	public void PreBake(string seed="")
	{
		Clear();
		if (string.IsNullOrEmpty(seed))
			seed = GenerateRandomSeed();
		_seed = seed;
		var state = Random.state;
		Random.InitState(HashUtility.Hash(_seed));
		if (emission)
		{
			float direction = Mathf.Sign(emissionModule.horizontalVelocity);
			//We override the slot distance. We place the last slot 1 "slot" outside of the distance. This allows us to leave one place open
			float runningDistance = direction * (emissionModule.distance);
			//We multiply by 0.5 because we don't consider enough that the emission module doesn't emit a cloud at position 0, so after 1 second it gets to the end of the slot zone, pretty much ensuring there won't be any cloud. This way it spawns clouds before it reaches 0
			float velocity = 0.5f * direction;
			float density = ComputeBaseDensity();
			//We're not considering the emission delay, because we're baking what's inside this and beyond, not before this, this is a good difference. If there's a delay of 3 sec, clouds will spawn like 
			//that only for the first 3 seconds, after that when spawning the first one, it'll proceed like if the delay was 0. 
			if (emissionModule.delay > 0)
			{
				float distanceMovedInDelay = velocity * emissionModule.delay;
				//We get rid of the useless distance, because its not friendly for computing, we want the value of distance movement 
				//in only one screen of distance, if not you may end with a lot of spawned clouds and stuff 
				distanceMovedInDelay %= emissionModule.distance;
				//We do it like this remembering the first cloud is already spawned before computing the for with runningDistance starting at the end of the grid for drawing the second cloud 
				//and making it move (second cloud takes it's place, because the first is deltaT = 0 seconds)
				runningDistance -= distanceMovedInDelay;
			}
			float lastPosition = runningDistance - emissionModule.distance * direction;
			//We know the algorithm is wrong when there are 2 screens of distance from the distance parameter, but doesn't mark it as time to end the loop 
			//Lets take an example : Distance = 20, velocity = 10, period = 0.2 approx 
			// emissionModule.distance * direction = a
			// We start at -20 and end at -40.
			// First movement : -20 --> 0 (go until out of the singleScreenMapDistance), We mark it with <>. 
			// Second movement : -20(moved forwards to map the old previous 0 skipping the algorithm) --> second movement that has real drawing logic ends at -40, we mark it with (). 
			// At the end of the for we're going to draw from (-40) --> <-20>, <-20> --> (-40) redrawing everything and adding 2 clouds to the map, and if it keeps like this
			// it's going to add a lot, we need to find the place where it has moved 1 single screen far from the last position where it's going 
			// We can find it like this, can't think about a cleaner approach because I don't know if I should sum or substract a (distance).
			while (runningDistance * direction > lastPosition * direction)
			{
				float previousDistance = runningDistance;
				EmitOne(new Vector2(previousDistance, 0));
				// deltaX = velocity·period = sign/(height·density), so spacing does not depend on
				// speed. Height 10 and density 0.005 put assets 20 units apart.
				float randomRange = Random.Range(-ComputeDensityVariation(), ComputeDensityVariation());
				float period = GetPeriod(emissionModule.height, density + randomRange, velocity);
				float deltaX = velocity * period;
				runningDistance -= deltaX;
			}
		}
		Random.state = state;
	}

	public void BakeRandom()
    {
		PreBake();
    }

	public void LoadSeed()
	{
		PreBake(_seed);
	}

	public string GenerateRandomSeed()
    {
		string values = "abcdefghjklmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ1234567890";
		var sb = new StringBuilder();
		for (int i = 0; i < 10; i++)
        {
			int r = Random.Range(0, values.Length - 1);
			sb.Append(values[r]);
        }
		return sb.ToString();
	}

	/// <summary>
	/// Also resets the no-duplicate memory, so the next pick may repeat the last asset.
	/// </summary>
	public void Clear()
	{
		foreach (var t in this._activeAssetTransforms)
		{
			Object.Destroy(t.gameObject);
		}
		_activeAssetTransforms.Clear();
		lastPickedAssetIndex = -1;
	}

	Vector3 ComputeCurrentEmissionLocation()
	{
		Vector3 ret = Vector3.zero;
		if (emission)
		{
			if (emissionModule.absolutePosition)
				ret = emissionModule.location;
			else
				ret = transform.position;
		}
		// The parallax offset applies even when emission is off.
		ret.x += currentParallaxOffset.x;
		ret.y += currentParallaxOffset.y;
		return ret;
	}

	Vector2 GetParallaxValues()
    {
		if(_parallaxDefine == null)
        {
			return Vector2.one;
        }
		return _parallaxDefine.parallaxValues;
    }

	/// <summary>
	/// Weighted pick. With odds [1, 3] the sum is 4: r ≤ 1 picks 0, otherwise r − 1 ≤ 3 picks 1.
	/// With noDiplicates a repeat is redrawn, unless that asset holds all the odds.
	/// </summary>
	GameObject PickAsset()
	{
		if (_assets.Count <= 0)
			return null;
		if (_assets.Count == 1)
			return _assets[0].asset;

		float sum = 0;
		for (int i = 0; i < _assets.Count; i++)
		{
			sum += _assets[i].odds;
		}

		int pick = -1;
		do
		{ // This loop will ensure no dupes are selected
			float r = Random.value * sum;
			for (int i = 0; i < _assets.Count; i++)
			{
				if (_assets[i].odds >= r)
				{
					pick = i;
					break;
				}
				r -= _assets[i].odds;
			}
		} while (emission && (emissionModule.noDiplicates && pick == lastPickedAssetIndex && (pick < 0 || sum > _assets[pick].odds)));

		if(pick>=0)
		{ 
			lastPickedAssetIndex = pick;
			return _assets[pick].asset;
		}
		return null;
	}

	float GetPeriod(float height, float density, float velocity)
    {
		// Seconds between emissions. Height 10, density 0.005 and velocity 2 give 1/0.1 = 10 s.
		return 1f / (height * density * Mathf.Abs(velocity));
    }

	IEnumerator EmissionManager()
	{
		if (emission && emissionModule.delay > 0)
		{
			yield return new WaitForSeconds(emissionModule.delay);
			// After the delay, one asset is emitted at once instead of waiting a full period.
			EmitOne();
		}
		while (true)
		{
			if (!emission)
			{
				yield return null;
				continue;
			}
			float density = ComputeBaseDensity();
			float velocity = ComputeBaseVelocity();

			if (density <= 0 || velocity == 0)
			{
				yield return null;
				continue;
			}

			float randomRange = Random.Range(-ComputeDensityVariation(), ComputeDensityVariation());
			float period = GetPeriod(emissionModule.height, density + randomRange, velocity);
			var startTime = GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME);
			var nextTime = startTime + period;
			while (GameUtil.GetCurrentTime(TimeMode.NORMAL_TIME) < nextTime)
			{
				// check if density or velocity changed
				if (density != ComputeBaseDensity() || velocity != ComputeBaseVelocity())
				{
                    velocity = ComputeBaseVelocity();
                    density = ComputeBaseDensity();
                    if (density <= 0 || velocity == 0)
					{
						yield return null;
						continue;
					}
					randomRange = Random.Range(-ComputeDensityVariation(), ComputeDensityVariation());
					period = GetPeriod(emissionModule.height, density + randomRange, velocity);
					nextTime = startTime + period;
				}
				yield return null;
			}

			EmitOne();
		}
	}

	public void EmitOne()
	{
		EmitOne(Vector2.zero);
	}

	public void EmitOne(Vector2 offset)
	{
		if (!emission)
		{
			return;
		}
		var pickedAsset = PickAsset();
		if (pickedAsset == null)
		{
			return;
		}
		var newAsset = Object.Instantiate(pickedAsset).transform;
		newAsset.gameObject.SetActive(true);
		// Parented under this object so Clear and scene teardown reach it. The z scale is taken
		// from this transform.
		newAsset.parent = this.transform;
		Vector3 pos = ComputeCurrentEmissionLocation() + (Vector3)offset;

		float rnd = Random.value;
		float distribution = Mathf.Clamp01(emissionModule.verticalDistribution.Evaluate(rnd));

		pos.y += emissionModule.height * distribution;
		newAsset.position = pos;
		float randomScale = ComputeBaseScale() + Random.Range(-ComputeScaleVariation(), ComputeScaleVariation());
		newAsset.localScale = new Vector3(randomScale, randomScale, transform.localScale.z);

		RenderingLayerMaskUpdater.SetupFor(newAsset.gameObject, false, false);

		_activeAssetTransforms.Add(newAsset);
	}

	private IEnumerator LifetimeManager()
	{
		while (true)
		{
			yield return null;
			// Removal is deferred because changing the list inside the foreach would break the
			// enumeration.
			List<Transform> toRemove = new List<Transform>();
			foreach (var t in _activeAssetTransforms)
			{
				// Destroyed once at least |distance| past the emitter in the direction of
				// horizontalVelocity's sign.
				if ((t.position.x - ComputeCurrentEmissionLocation().x) * Mathf.Sign(emissionModule.horizontalVelocity) >= Mathf.Abs(emissionModule.distance))
				{
					toRemove.Add(t);
				}
			}
			foreach (var t in toRemove)
			{
				_activeAssetTransforms.Remove(t);
				Object.Destroy(t.gameObject);
			}
		}
	}

	IEnumerator MovementManager()
	{
		while (true)
		{
			yield return null;
			foreach (var t in _activeAssetTransforms)
			{
				Vector3 nextPos = ComputeCurrentEmissionLocation();
				nextPos.y = t.position.y;
				nextPos.x += emissionModule.distance;
				// A negative velocity makes MoveTowards step away from the target, so assets
				// travel the other way.
				t.position = Vector3.MoveTowards(t.position, nextPos, ComputeBaseVelocity() * Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// Everything is shifted by camera movement × (1 − layer factor). A factor of 1 stays fixed in
	/// the world; 0 moves fully with the camera. Camera +10 at factor 0.25 shifts assets +7.5.
	/// lastCameraPosition starts at zero, so the first frame applies the whole camera position.
	/// </summary>
	void LateUpdate()
	{
		if (!parallax) return;

		if (_parallaxDefine == null) return;
		var thisFrameCameraPos = _parallaxManager.CalculateUsedCameraPosition();
		var cameraDelta = thisFrameCameraPos - lastCameraPosition;

		currentParallaxOffset.x += cameraDelta.x * (1 - GetParallaxValues().x);
		currentParallaxOffset.y += cameraDelta.y * (1 - GetParallaxValues().y);

		foreach (var t in _activeAssetTransforms)
		{
			Vector3 p = t.position;
			p.x += cameraDelta.x * (1 - GetParallaxValues().x);
			p.y += cameraDelta.y * (1 - GetParallaxValues().y);
			t.position = p;
		}
		lastCameraPosition = thisFrameCameraPos;
	}

	private void OnDrawGizmosSelected()
	{
		if (!emission)
		{
			return;
		}
		Gizmos.color = Color.red;
		Vector3 loc = transform.position;
		if (Application.isPlaying)
			loc = ComputeCurrentEmissionLocation();
		else if (emissionModule.absolutePosition)
			loc = emissionModule.location;

		var top = loc;
		top.y += emissionModule.height;
		var bottom = loc;
		Gizmos.DrawLine(bottom, top);
		Vector3 xOffset = new Vector3(5f, 0f, 0f);
		Gizmos.DrawLine(top - xOffset, top + xOffset);
		Gizmos.DrawLine(bottom - xOffset, bottom + xOffset);
		var nextBottom = loc;
		nextBottom.x += Mathf.Sign(emissionModule.horizontalVelocity) * emissionModule.distance;
		Gizmos.DrawLine(loc, nextBottom);
		var arrow1 = nextBottom;
		arrow1.x += Mathf.Sign(emissionModule.horizontalVelocity) * -2;
		arrow1.y += 2;
		Gizmos.DrawLine(nextBottom, arrow1);
		var arrow2 = nextBottom;
		arrow2.x += Mathf.Sign(emissionModule.horizontalVelocity) * -2;
		arrow2.y += -2;
		Gizmos.DrawLine(nextBottom, arrow2);
	}
}
