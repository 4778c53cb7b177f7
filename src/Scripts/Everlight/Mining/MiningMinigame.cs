/*
 * Holds the state of a rock being mined with a pickaxe, driven by an animator state machine
 * through ChargePickaxe, MineItem and SetTriggerIfBroken states. Swing turns charge time into hits
 * through the charge table. Hit shows cracks in proportion to hits and calls Break at the last
 * step. Break spawns rewards and waits for the pickaxe's return animation before ending the
 * interaction. The state machine animator is enabled only between interaction start and end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MiningMinigame : InteractionResponse
{
    public enum VisualEffect
    {
        NONE,
        LOW,
        MED,
        HIGH
    }

    /// <summary>
    /// At certain percentage of the swing how many hits do you get
    /// </summary>
    [Serializable]
    public struct ChargeSettings
    {
        /// <summary>
        /// Entries are expected in ascending chargeRequired order; Swing and GetVisualEffect both
        /// pick the highest entry reached only under that order.
        /// </summary>
        [Range(0, 1)][Tooltip("Between 0 and 1 what % of the swing is required")]
        public float chargeRequired;
        public int hitCount;
        public VisualEffect visual;
    }

    [Tooltip("The amount of time the pickaxe charges before failing")]
    public float _swingTime;

    [Tooltip("The % of swing time required for this swing to count as a hit")]
    public float _minChargeToDamage;

    [Tooltip("The range of max number of hits this rock can take. The sampled number is rounded to the nearest integer")]
    public ValueRange _maxHitsRange;
    
    public List<ChargeSettings> _chargeSettingTable;

    public ItemCreator _rewards;

    [SerializeField]
    private Animator _stateMachineAnimator;

    [SerializeField]
    private ItemSpawner _itemSpawner;

    [SerializeField]
    private List<GameObject> _cracks;

    /// <summary>
    /// Total hits needed to break the rock; Hit and broken both measure _currentHits against it.
    /// </summary>
    public int _nbHitsRequired = 10;
    public List<ScreenShake> _screenShakes = new List<ScreenShake>();

    private int _currentHits;
    /// <summary>
    /// Tracks the AnimationCompleted subscription so the handler is added once and removed at
    /// interaction end.
    /// </summary>
    private bool _hasSubscribedToAnimationEnd;

    /// <summary>
    /// Fraction of _swingTime the current charge has reached, written every frame by ChargePickaxe.
    /// </summary>
    public float swingProgress { get; set; }

    /// <summary>
    /// Consecutive over-charge failures; ChargePickaxe resets it on any release.
    /// </summary>
    public int longFailCountInARow { get; set; }

    public VisualEffect currentVisualEffectState
    {
        get
        {
            return GetVisualEffect(swingProgress);
        }
    }

    public bool broken
    {
        get { return _currentHits >= _nbHitsRequired; }
    }

    public event Action SwingComplete;
    public event Action Broke;
    
    private void Awake()
    {
        // Kept off until an interaction starts, so the state machine does not run while idle.
        _stateMachineAnimator.enabled = false;
        ResetMinigame();
    }

    public void ResetMinigame()
    {
        _currentHits = 0;
        foreach (GameObject gameObject in _cracks)
        {
            gameObject.SetActive(false);
        }
    }

    protected override void OnInteractionStart()
    {
        // Points every screen shake's rumble at the interacting player, but only when the
        // controller is a PlayerController.
        if(_screenShakes != null && _screenShakes.Count > 0)
        {
            PlayerController playerController = interactingCharacter._controller as PlayerController;
            if (playerController != null)
            {
                foreach(ScreenShake screenShake in _screenShakes)
                {
                    screenShake.PlayerIdForRumble = playerController._playerId;
                }
            }
        }

        _stateMachineAnimator.enabled = true;
    }

    protected override void OnInteractionEnd()
    {
        _stateMachineAnimator.SetTrigger("Reset");
        _stateMachineAnimator.enabled = false;
        if (_hasSubscribedToAnimationEnd)
        {
            interactingCharacter._animator.AnimationCompleted -= ExitAnimationCallback;
            _hasSubscribedToAnimationEnd = false;
        }
    }

    /// <summary>
    /// chargeTime is in seconds and is divided by _swingTime here. Scanning from the end, the first
    /// entry whose chargeRequired is strictly below the fraction adds its hitCount. With entries
    /// 0.2→1, 0.5→2 and 0.8→3, a 0.6 charge adds 2 hits, and a charge of exactly 0.2 adds none.
    /// </summary>
    public void Swing(float chargeTime)
    {
        float swingCompletionPercentage = chargeTime / _swingTime;

        // Starts from the highest index working it's way down on the list
        for (int i = _chargeSettingTable.Count - 1; i >= 0; i--)
        {
            if (swingCompletionPercentage > _chargeSettingTable[i].chargeRequired)
            {
                _currentHits = _currentHits + _chargeSettingTable[i].hitCount;
                break;
            }
        }

        if (SwingComplete != null)
        {
            SwingComplete();
        }
    }

    /// <summary>
    /// Returns the visual of the last entry in list order whose chargeRequired the progress
    /// exceeds, or NONE if there is no such entry.
    /// </summary>
    private VisualEffect GetVisualEffect(float swingProgress)
    {
        VisualEffect effect = VisualEffect.NONE;
        foreach(var charge in _chargeSettingTable)
        {
            if(swingProgress > charge.chargeRequired)
            {
                effect = charge.visual;
            }
        }
        return effect;
    }

    /// <summary>
    /// Uses one more step than there are cracks, and the last step is the break. With 3 cracks and
    /// 10 hits required, 6 hits give round(0.6 × 4) = 2 cracks shown. 9 hits round to 4, which
    /// calls Break, while broken stays false until hits reach 10.
    /// </summary>
    public void Hit()
    {
        int numCracks = _cracks.Count + 1;
        int cracksToShow = Mathf.RoundToInt(Mathf.Clamp01((float)_currentHits / (float)_nbHitsRequired) * numCracks);
        // First Strike
        if (cracksToShow == 0)
        {
            foreach (GameObject crack in _cracks)
            {
                crack.SetActive(false);
            }
        }
        if (cracksToShow == numCracks)
        {
            Break();
        }
        else
        {
            for (int i = cracksToShow - 1; i >= 0; i--)
            {
                _cracks[i].SetActive(true);
            }
        }
    }

    public void Break()
    {
        List<ItemData> rewards = _rewards.GetItemDatas();
        _itemSpawner.SpawnGroup(rewards);
        GameUtil.EventManager.FireEvent(GameEventType.ITEMS_CRAFTED,
                                        new CraftItemsGameEventParams(this.interactingCharacter, rewards));

        // The break sound plays only when something listens to Broke.
        if (this.Broke != null)
        {
            Broke();
            GameUtil.PlayerAudioManager.PlaySound("Mining_RockBreak");
        }

        // Ending is deferred to ExitAnimationCallback so the pickaxe's return animation can finish
        // first.
        if (!_hasSubscribedToAnimationEnd)
        {
            interactingCharacter._animator.AnimationCompleted += ExitAnimationCallback;
        }
        _hasSubscribedToAnimationEnd = true;
    }

    /// <summary>
    /// Ends the interaction when the return-to-idle clip completes, then resets and disables the
    /// state machine animator if it still exists.
    /// </summary>
    private void ExitAnimationCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == "Pickaxe_Hit_to_Idle")
        {
            InteractEnd();
            if(_stateMachineAnimator)
            {
                _stateMachineAnimator.SetTrigger("Reset");
                _stateMachineAnimator.enabled = false;
            }
        }
    }

    private bool ValidateRewardsTable(List<ChargeSettings> table)
    {
        if(table.Count == 0)
        {
            return true;
        }

        float prev = 0;
        foreach(ChargeSettings setting in table)
        {
            if(setting.chargeRequired < prev)
            {
                return false;
            }
            prev = setting.chargeRequired;
        }

        return true;
    }
}
