/*
 * Runs the crusher interaction: the player first loads the hopper through a trade, then each
 * loaded unit is crushed by pressing the crush control as many times as its CrusherMinigameData
 * requires, and its outputs are spawned. GameplayMaster drives the sequence as coroutines:
 * PromptPlayerForItems, then CrushItem per unit with CrushOne animating the plunger per press,
 * then ExitProtocol. commited is written by the trade event and read once the trade ends; canEnd
 * is written by an animation event and gates the exit. Toggle tables mirror in-use, loading and
 * hopper-loaded state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CrusherMinigame : InteractionResponse
{
	[System.Serializable]
	public class Parameters
	{
		public ConfigurableInput crushControl;
		public ConfigurableInput exitControl;
		public AnimationCurve crusherMotionDown;
		public AnimationCurve crusherMotionUp;
		public float crusherHoldTime;
		public string whileTradingAnimation;
		public string inAnimation;
		public string pushAnimation;
		public string outAnimation;

		public BalanceDataProperty upgradeYieldMultiplier;
	}

	[System.Serializable]
	public class Components
	{
		public TradeHandler tradeHandler;
		public Inventory rockContainer;
		public Transform plunger;
		public ItemSpawner spawner;
		public List<ScreenShake> screenShakes = new List<ScreenShake>();
	}

	[System.Serializable]
	public class Toggles
	{
		public ToggleTable whileInUse;
		public ToggleTable whileHopperLoaded;
		public ToggleTable whileInUseAndHopperLoaded;
		public ToggleTable whileLoadingHopper;
	}

	[System.Serializable]
	public class VFX
	{
		public float pistonYPosToFireEventAt;
	}

	public Parameters _parameters;
	public Components _components;
	public Toggles _toggles;
	public Toggles _vfx;

	public UnityEvent _crushEvent;

	CrusherMinigameData _currentData;
	bool commited;
	private bool _isUpgraded;

	//Prime the minigame configuration
	protected override void OnInteractionStart()
	{

		if (_components.screenShakes != null && _components.screenShakes.Count > 0)  {
			// Rumble goes to the interacting player's id; NPC controllers leave the shakes
			// unchanged.
			PlayerController player = interactingCharacter._controller as PlayerController;
			if(player != null) {
				foreach(ScreenShake screenShake in _components.screenShakes)
				{
					screenShake.PlayerIdForRumble = player._playerId;
				}
			}
		}

		commited = false;

		if(!string.IsNullOrEmpty(_parameters.whileTradingAnimation))
			interactingCharacter._animator.Play(_parameters.whileTradingAnimation);

		StartCoroutine(GameplayMaster());
		_components.tradeHandler.TradeCommited += OnTradeCommited;
		_components.rockContainer.ItemCountChanged += OnItemCountChanged;
		// Seeds the combined toggle from the hopper contents present at start.
		_toggles.whileInUseAndHopperLoaded.Toggle(_components.rockContainer.GetStackCount() > 0);
	}

	protected override void OnInteractionEnd()
	{
		// Stopping coroutines also halts any crush or exit sequence midway; whileHopperLoaded is
		// left alone so it keeps following the hopper.
		StopAllCoroutines();
		_toggles.whileInUse.ToggleOff();
		_toggles.whileInUseAndHopperLoaded.ToggleOff();
		_toggles.whileLoadingHopper.ToggleOff();
		_components.tradeHandler.TradeCommited -= OnTradeCommited;
	}

	private void OnItemCountChanged(int count)
	{
		_toggles.whileHopperLoaded.Toggle(_components.rockContainer.GetStackCount() > 0);
		// The combined toggle is only on while the interaction is running.
		_toggles.whileInUseAndHopperLoaded.Toggle((running && _components.rockContainer.GetStackCount() > 0));
	}

	public void Upgrade()
	{
		_isUpgraded = true;
	}

	public void RemoveUpgrade()
	{
		_isUpgraded = false;
	}

	protected override void OnDisable()
	{
		// Cancels any open trade so it does not outlive the disabled crusher.
		_components.tradeHandler.CancelTrade();
		base.OnDisable();
	}

	void OnTradeCommited()
	{
		commited = true;
		_toggles.whileHopperLoaded.Toggle(_components.rockContainer.GetStackCount() > 0);
	}

	IEnumerator GameplayMaster()
	{
		_toggles.whileLoadingHopper.ToggleOn();
		yield return StartCoroutine(PromptPlayerForItems());
		_toggles.whileLoadingHopper.ToggleOff();

		// The trade ended without a commit, so there is nothing to crush.
		if (!commited)
		{
			InteractEnd();
		}
		else
		{
			System.Collections.Generic.List<ItemStack> stacks = _components.rockContainer.GetItems();
			_toggles.whileInUse.ToggleOn();
			interactingCharacter._animator.Play(_parameters.inAnimation);

			yield return new WaitUntil(() => !interactingCharacter._animator.Playing);

			// Each unit is crushed separately; the count is read up front because CrushItem
			// removes one unit per pass.
			foreach(ItemStack stack in stacks) {
				if(stack.Item != null) {
					int count = stack.Quantity;
					for(int i = 0; i < count; i++) {
						if (!running) { yield break; }
						yield return StartCoroutine(CrushItem(stack.Item));
					}
				}
			}

			yield return StartCoroutine(ExitProtocol());
		}
	}

	IEnumerator PromptPlayerForItems()
	{
		if (!running) { yield break; }
		_components.tradeHandler.BeginTrade(interactingCharacter, _components.rockContainer);
		yield return new WaitForTrade(_components.tradeHandler);
	}

	IEnumerator CrushItem(ItemData item)
	{
		if (!running) { yield break; }
		_currentData = item.GetData<CrusherMinigameData>();

		// Items without CrusherMinigameData stop here and stay in the hopper.
		if(_currentData == null)
			yield break;

		int remainingCrushes = _currentData.requiredCrushes;

		// Input is polled once per frame, and each crush press plays a whole CrushOne before the
		// next is read.
		while(running && remainingCrushes > 0)
		{
			if(_parameters.crushControl.GetInputPositive(interactingCharacter._controller))
			{
				yield return StartCoroutine(CrushOne());
				remainingCrushes--;
			}

			if (_parameters.exitControl.GetInputPositive(interactingCharacter._controller))
				yield return StartCoroutine(ExitProtocol());

			yield return null;
		}

		_components.rockContainer.RemoveItem(item);
		GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED, new CraftItemsGameEventParams(interactingCharacter, _currentData.output.GetItemDatas()));

		List<ItemData> items = _currentData.output.GetItemDatas();
		if (_isUpgraded && items.Count > 0)
		{
			ItemData dataToUse = items[0];
			// Upgrade adds copies of the first output: 3 items with multiplier 1.5 give (int)4.5 -
			// 3 = 1 extra; a multiplier of 1 or less adds none.
			int multiplyTime = (int)(items.Count * _parameters.upgradeYieldMultiplier) - items.Count;
			for (int i = 0; i < multiplyTime; i++)
			{
				items.Add(dataToUse);
			}
		}

		_components.spawner.SpawnGroup(items);
	}

	IEnumerator CrushOne()
	{
		//Do animation
		float startTime = Time.time;
		// Motion lasts until the last key's time; the curves give a Y offset from where the
		// plunger started this press, and each must have at least one key.
		float motionRuntime = _parameters.crusherMotionDown.keys[_parameters.crusherMotionDown.length-1].time;
		float startY = _components.plunger.position.y;
		Vector3 pos = _components.plunger.position;
		pos.y = startY + _parameters.crusherMotionDown.Evaluate(0);
		_components.plunger.position = pos;

		interactingCharacter._animator.PlayFromFrame(_parameters.pushAnimation, 0);

        while (running && Time.time < startTime + motionRuntime)
        {
            yield return null;
            pos.y = startY + _parameters.crusherMotionDown.Evaluate(Time.time - startTime);
            _components.plunger.position = pos;
        }

		// Snaps to the curve's final value so frame timing cannot leave the plunger short of the
		// end.
		pos.y = startY + _parameters.crusherMotionDown.Evaluate(motionRuntime);
		_components.plunger.position = pos;

		// Fired at the bottom of the stroke, before the hold.
		_crushEvent.Invoke();

		yield return new WaitForSeconds(_parameters.crusherHoldTime);

		startTime = Time.time;
		motionRuntime = _parameters.crusherMotionUp.keys[_parameters.crusherMotionUp.length - 1].time;

		while (running && Time.time < startTime + motionRuntime)
		{
			yield return null;
			pos.y = startY + _parameters.crusherMotionUp.Evaluate(Time.time - startTime);
			_components.plunger.position = pos;
		}

		// The up curve's final value is where the plunger rests afterward, relative to startY.
		pos.y = startY + _parameters.crusherMotionUp.Evaluate(motionRuntime);
		_components.plunger.position = pos;
	}

	bool canEnd;

	public IEnumerator ExitProtocol()
	{
		_toggles.whileInUse.ToggleOff();
		_toggles.whileInUseAndHopperLoaded.ToggleOff();
		_toggles.whileLoadingHopper.ToggleOff();
		
		// Reset before the out animation so only its CanEnd event frame releases the first wait.
		canEnd = false;
		interactingCharacter._animator.Play(_parameters.outAnimation);

		interactingCharacter._animator.AnimationEventTriggered += AnimationEventTriggered;

		yield return new WaitUntil(() => canEnd);

		// After CanEnd the player can cut the animation short by moving right, jumping or pressing
		// exit.
		yield return new WaitUntil(() => !interactingCharacter._animator.Playing
		                              || interactingCharacter._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x > 0f
		                              || interactingCharacter._controller.GetAction(InputType.JUMP)
											|| _parameters.exitControl.GetInputPositive(interactingCharacter._controller));
		
		InteractEnd();
	}

	void AnimationEventTriggered(tk2dSpriteAnimator a, tk2dSpriteAnimationClip c, int frame, string data) {
		if (data == "CanEnd") {
			canEnd = true;
		}
	}
}
