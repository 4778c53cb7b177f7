/*
 * Runs a two-character sawing activity. A Player becomes mainCharacter, a non-player becomes
 * otherCharacter, and the activity starts only once both slots are filled. While running, a
 * separate state-machine Animator is enabled, the saw sprites can be moved to a foreground sorting
 * layer, and the other character can be pinned to the main character's attach point. Leaving or
 * cancelling plays a cancel clip on both characters, and the activity ends when the main
 * character's clip completes. When the tree despawns, a reward group is chosen by distance sawed
 * and its items are spawned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.Events;
using UnityEngine.UI;

public class WoodcuttingMinigame : BaseMulticharacterActivity
{
	public Character mainCharacter { get; private set; }
	public Character otherCharacter { get; private set; }

	[Tooltip("The animation that plays when cancelling the minigame")]
	public String _cancelAnimation;
	[Tooltip("The speed at which the saw moves if inputs are matching")]
	public float _sawSpeed;
	[Tooltip("The zone that must be covered to count as a full stroke. Number is 0-1 as a % of saw width")]
	public float _strokeZone;
	[Tooltip("The patter of push and pull for an AI character. Positive will push towards the player, negative will pull.")]
	public AnimationCurve _AIPushPullCurve;
	[Tooltip("The color of the saw based on tension. Tension is normalized from 0 to 1")]
	public Gradient _tensionColorGradient;
	[Tooltip("The speed at which tension decays when the players are cooperating")]
	public float _tensionDecayRate;
	[Tooltip("The speed at which tension builds when the players aren't cooperating, but they aren't pulling in opposite directions")]
	public float _tensionSlowBuildRate;
	[Tooltip("The speed at which tension builds when the players are pulling opposite directions")]
	public float _tensionFastBuildRate;
	[Tooltip("Adds to the current saw distance travelled to penalize player rewards for breaking the saw")]
	public float _failurePenalty;
	[Tooltip("The rewards depending on how close to perfect you are. Score is measured in distance past perfect. 0 means they sawed perfectly, 5 means they went 5 units of sawing distance over what was required.")]
	public List<RewardGroup> rewards;
	public GameObject toggleEmergencyLerp;
	public Animator _stateMachineAnimator;
	public WoodcuttingTree _tree;

	public String _catAttachPoint;
	public AreaItemSpawner _successSpawner;
	public ParticleSystem _sawDustParticles;
	public ScreenShake _screenShake;
	public float emergencyLerpTimeout = 10f;

	public String _setSawLayer;
	public int _sawOrderInLayer;
	public Character lastMainCharacter;
	public Character lastOtherCharacter;

	public UnityEvent WoodcuttingSuccessful;

	[System.NonSerialized]
	[HideInInspector]
	public bool _clipCat;
	[System.NonSerialized]
	[HideInInspector]
	public float _sawDistanceTraveled;

	public List<GameObject> _enabledWhileCatPushingLeft = new List<GameObject>();
	public List<GameObject> _enabledWhileCatPushingRight = new List<GameObject>();

	public float currentTension { get; set; }

	public float targetEverlightPosition { get; set; }

	public float interpolatedEverlightPosition { get; set; }

	/// <summary>
	/// float.MaxValue means no emergency toggle is pending; Update compares the current time
	/// against it.
	/// </summary>
	float _emergencyLerpTime = float.MaxValue;
	tk2dSprite _everlight;
	tk2dSprite _catEverlight;
	String _oldSawLayer;
	int _oldSawOrder;
	String _oldCatSawLayer;
	int _oldCatSawOrder;
	float _oldCatY;
	bool _inExitAnimation;

	public const int RequiredCharactersCount = 2;

	private void Awake()
	{
		// Kept off until OnActivityStart so the state machine does not run before both characters
		// have joined.
		_stateMachineAnimator.enabled = false;

		_tree.TreeDespawned += OnTreeDespawnedCallback;

		// rewards[0] is read unconditionally when the tree despawns, so an empty list fails there
		// as well.
		if(rewards.Count == 0) {
			Debug.LogError(this.gameObject.name + ": Rewards must be set for woodcutting");
		}

		_sawDistanceTraveled = 0.0f;

	}

	protected override void OnActivityStart()
	{
		_tree._audioManager.PlaySound("Woodcutting_Intro");

		_everlight = mainCharacter._everlight.GetComponent<tk2dSprite>();
		_catEverlight = otherCharacter._everlight.GetComponent<tk2dSprite>();
		if(_everlight == null) {
			Debug.LogError(this.gameObject.name + ": No sprite found on everlight component of main character");
		}
		// The original sorting of both saws is saved before BringSawToForeground can change it, so
		// RevertSawSortingLayer can restore it.
		_oldSawLayer = _everlight.CachedRenderer.sortingLayerName;
		_oldSawOrder = _everlight.CachedRenderer.sortingOrder;
		_oldCatSawLayer = _catEverlight.CachedRenderer.sortingLayerName;
		_oldCatSawOrder = _catEverlight.CachedRenderer.sortingOrder;

		currentTension = 0;

		targetEverlightPosition = 0.5f;
		interpolatedEverlightPosition = targetEverlightPosition;

		_stateMachineAnimator.enabled = true;

		// With PingPong, evaluating the curve past its last key mirrors back, so AI push and pull
		// repeat for the whole activity.
		_AIPushPullCurve.postWrapMode = WrapMode.PingPong;

		_clipCat = false;

		// Only y is saved; UnclipCat restores y and leaves x where the attach point put it.
		_oldCatY = otherCharacter.transform.position.y;

		_inExitAnimation = false;
	}

	protected override void OnActivityEnd()
	{
		// Cancel time
		_emergencyLerpTime = float.MaxValue;
		_inExitAnimation = false;

		_stateMachineAnimator.SetTrigger("Reset");
		_stateMachineAnimator.enabled = false;
		// Runs before the character references are cleared, because both methods reach through the
		// characters' objects.
		UnclipCat();
		RevertSawSortingLayer();
		mainCharacter = null;
		otherCharacter = null;

		// The success event fires only when the tree is no longer intact, not on every end.
		if(!_tree.intact && WoodcuttingSuccessful != null) {
			WoodcuttingSuccessful.Invoke();
		}
	}

	protected override void OnCharacterJoin(Character character)
    {
        // More than RequiredCharactersCount interacting characters sends the joining character
        // straight back out.
        if (interactingCharacters.Count > RequiredCharactersCount)
        {
            LeaveActivity(character);
            return;
        }

        if (character._characterType == CharacterType.Player)
        {
            if (toggleEmergencyLerp != null) // Some things just don't have emergency lerp
            {
                // A Player join schedules the emergency toggle emergencyLerpTimeout seconds later,
                // 10 by default; a non-player join cancels it below.
                _emergencyLerpTime = Time.time + emergencyLerpTimeout;
            }

            mainCharacter = character;
            lastMainCharacter = character;
        }
        else
        {
            _emergencyLerpTime = float.MaxValue;

            // A second non-player is rejected, while a Player joining when mainCharacter is
            // already set replaces it.
            if (otherCharacter != null)
            {
                LeaveActivity(character);
                return;
            }

            otherCharacter = character;
            lastOtherCharacter = character;
        }

        if (mainCharacter != null && otherCharacter != null)
        {
            StartActivity();
        }

    }



	protected override void OnCharacterLeave(Character character)
	{
		// The animator is enabled only between start and ExitProtocol, so this runs the exit at
		// most once. It comes before the references are cleared because it plays the cancel clip
		// on both characters.
		if(_stateMachineAnimator.enabled) {
			ExitProtocol();
		}

		if(character == mainCharacter) {
			_emergencyLerpTime = float.MaxValue;
			mainCharacter._animator.Resume();
			mainCharacter = null;
		}

		if(character == otherCharacter) {
			otherCharacter._animator.Resume();
			otherCharacter = null;
		}
	}

	void OnTreeDespawnedCallback()
	{
		// Starts from rewards[0], and each later group whose threshold is below the distance
		// replaces it. E.g. thresholds 0, 2, 5 with distance 3 pick the second group, since 3 > 2
		// but not > 5.
		RewardGroup reward = rewards[0];
		for(int i = 1; i < rewards.Count; i++) {
			if(_sawDistanceTraveled > rewards[i].distanceSawed) {
				reward = rewards[i];
			}
		}

        List<ItemData> rewardsList = reward.itemCreator.GetItemDatas();
        _successSpawner.SpawnGroup(rewardsList);

		GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(
			lastMainCharacter, rewardsList));

        // One log sound plays per spawned item.
        for (int i =  0; i < rewardsList.Count; i++)
        {
			_tree._audioManager.PlaySound("Woodcutting_Log");
        }
    }

	public void BringSawToForeground()
	{
		_everlight.CachedRenderer.sortingLayerName = _setSawLayer;
		_everlight.CachedRenderer.sortingOrder = _sawOrderInLayer;

		_catEverlight.CachedRenderer.sortingLayerName = _setSawLayer;
		_catEverlight.CachedRenderer.sortingOrder = _sawOrderInLayer;
	}

	public void RevertSawSortingLayer()
	{
		_everlight.CachedRenderer.sortingLayerName = _oldSawLayer;
		_everlight.CachedRenderer.sortingOrder = _oldSawOrder;

		_catEverlight.CachedRenderer.sortingLayerName = _oldCatSawLayer;
		_catEverlight.CachedRenderer.sortingOrder = _oldCatSawOrder;
	}

	private void LateUpdate ()
	{

		if ( state != ActivityState.Running ) return;

		if(_clipCat) {
			// Done in LateUpdate so the other character follows the attach point after this
			// frame's movement.
			otherCharacter.transform.position = mainCharacter._attachPoints[_catAttachPoint].position;
		}

	}

	void Update()
	{
		// Deactivating then reactivating in the same frame re-runs the object's disable and enable
		// handlers; the time is then reset, so this fires once per schedule.
		if(Time.time > _emergencyLerpTime) {
			toggleEmergencyLerp.SetActive(false);
			toggleEmergencyLerp.SetActive(true);
			_emergencyLerpTime = float.MaxValue;
		}
	}

	public void ClipCat()
	{
		if(state != ActivityState.Running) {
			return;
		}

		_clipCat = true;
	}

	public void UnclipCat()
	{
		if(_clipCat == false) {
			return;
		}

		// Once the activity has ended, the stored y is no longer applied.
		if(state == ActivityState.Ended) {
			return;
		}

		_clipCat = false;

		Vector3 pos = otherCharacter.transform.position;
		pos.y = _oldCatY;
		otherCharacter.transform.position = pos;
	}

	public override void CancelActivity()
	{
		
		if(state != ActivityState.Running) {
			return;
		}

		// Ignored when cancelling is disabled or the exit clip is already playing; when locked,
		// the request is only flagged.
		if(_cancelable == false || _inExitAnimation) {
			return;
		}

		if(locked == true) {
			_cancelRequestReceived = true;
		}else {
			ExitProtocol();
		}
	}

	void ExitProtocol()
	{
		if(toggleEmergencyLerp != null) toggleEmergencyLerp.SetActive(false);
		_emergencyLerpTime = float.MaxValue;
		mainCharacter._animator.Resume();

		// The trigger is set before disabling so the state machine is back at its reset state when
		// it is next enabled.
		_stateMachineAnimator.SetTrigger("Reset");
		_stateMachineAnimator.enabled = false;
		UnclipCat();
		// The activity ends only through this callback, when the main character's cancel clip
		// completes.
		mainCharacter._animator.AnimationCompleted += MainCharacterAnimationCompletedCallback;

		mainCharacter._animator.Play(_cancelAnimation);
		otherCharacter._animator.Play(_cancelAnimation);

		_inExitAnimation = true;

		_screenShake.gameObject.SetActive(false);
		_sawDustParticles.Stop();
	}

	void MainCharacterAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Completion of any other clip is ignored.
		if(clip.name == _cancelAnimation) {
			EndActivity();
		}
	}

	/// <summary>
	/// True when each distanceSawed is at least the one before it, starting from 0. E.g. 0, 2, 5
	/// passes, 0, 5, 2 fails, a negative first value fails, and an empty list passes.
	/// </summary>
	bool RewardGroupsInOrder(List<RewardGroup> rglist)
	{
		if(rglist.Count == 0) {
			return true;
		}

		float last = 0;
		foreach(RewardGroup rg in rglist) {
			if(rg.distanceSawed < last) {
				return false;
			}else {
				last = rg.distanceSawed;
			}
		}

		return true;
	}

	[Serializable]
	public struct RewardGroup
	{
		/// <summary>
		/// Threshold compared against _sawDistanceTraveled when choosing the reward.
		/// </summary>
		public float distanceSawed;
		public ItemCreator itemCreator;
	}
}
