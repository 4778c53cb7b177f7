/*
 * Runs the shearing interaction. For a furry sheep it moves the player beside the sheep, freezes
 * the sheep and plays the player's animation. When that animation completes, it spawns loot from
 * the table and switches objects. When the sheep's own "Shear" clip completes, it frees the sheep,
 * fires SHEEP_SHEARED and spawns a wool prop that fades out. A sheep already sheared ends the
 * interaction at once, and any wool still fading is destroyed when the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class SheepShearInteractionResponse : InteractionResponse
{
    public string _animation;
    public ItemSpawner _spawner;
    public LootGroupTable _resourceTable;
    public BehaviourManager _behaviourManager;
    public Transform _goToPosition;
    public Transform _goToPositionRight;
    public List<GameObject> _objectsToEnableOnCollect;
    public List<GameObject> _objectsToDisableOnCollect;
    public float _woolFadeTime = 15f;
    public GameObject _sheepWool;
    public PaletteSwap _paletteSwap;
    public UnityEvent GotResource;

    private SheepController _sheepController;
    private AnimalStateManager _sheepState;
    private GameObject _spawnedWool;

    protected override void OnInteractionStart()
    {
        // Feeding and growth behaviours are removed for the duration of the interaction.
        this._behaviourManager.RemoveBehaviourFlag(BehaviourFlag.TRADE_FEED);
        this._behaviourManager.RemoveBehaviourFlag(BehaviourFlag.GROW);
        this._sheepController = this._behaviourManager._controller.GetComponent<SheepController>();
        this._sheepState = this._behaviourManager.GetComponentInParent<AnimalStateManager>();
        this._behaviourManager._controller.enabled = false;
        // Uses the right-hand stand point when the sheep last faced right or straight (x >= 0),
        // otherwise the left one.
        var position = this._behaviourManager.lastActiveDirection.x >= 0
            ? (Vector2) this._goToPositionRight.position
            : (Vector2) this._goToPosition.position;

        if (this._sheepState._resourceState == AnimalResourceState.SHEEP_FUR)
        {
            // Moves the player over 0.5; LerpInCompletedCallback continues the sequence on
            // arrival.
            interactingCharacter._lerp.LERPToLocation(position, .5f, 0, this.interactingCharacter._lerp._locationCorrectionAnimation, LerpInCompletedCallback);
        }
        else if (this._sheepState._resourceState == AnimalResourceState.SHEEP_SHEARED)
        {
            this.InteractEnd();
        }
    }

    protected override void OnDisable()
    {
        if (this._spawnedWool != null) Destroy(this._spawnedWool);
        base.OnDisable();
    }

    void LerpInCompletedCallback(bool obj)
    {
        // The player sprite is flipped exactly when the sheep last faced left.
        var b = (sbyte) (this._behaviourManager.lastActiveDirection.x < 0 ? 1 : 0);
        var isLeft = b == 1;
        this.interactingCharacter._animator.Sprite.FlipX = isLeft;
        this._behaviourManager.AddBehaviourFlag(BehaviourFlag.TRADE);
        // The player handler is removed in OnInteractionEnd; the sheep handler is removed only
        // after a clip named "Shear" completes.
        this.interactingCharacter._animator.AnimationCompleted += this.AnimationCompletedCallback;
        this._behaviourManager._animator.AnimationCompleted += SheepAnimationCompletedCallback;
        // With no animation name set, nothing is played here.
        if (!string.IsNullOrEmpty(this._animation))
        {
            this.interactingCharacter._animator.Play(this._animation);
        }

        this._sheepController.StopSheep();
    }

    protected override void OnInteractionEnd()
    {
        this.interactingCharacter._animator.AnimationCompleted -= this.AnimationCompletedCallback;
        this.StopAllCoroutines();
    }

    void AnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        foreach (var i in this._resourceTable.GetItemDatas())
        {
            this._spawner.Spawn(i);
        }

        // Ends the interaction, which unhooks the player handler, before switching objects and
        // raising GotResource.
        this.InteractEnd();
        this.DisableObjects();
        this.EnableObjects();
        if (GotResource != null)
        {
            GotResource.Invoke();
        }
        // The controller stays off here; SheepAnimationCompletedCallback turns it back on.
        this._behaviourManager._controller.enabled = false;
    }

    private void SheepAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Other completed clips are ignored and leave this handler subscribed.
        if (clip.name.Equals("Shear"))
        {
            StartCoroutine(SpawnFadingWool(_woolFadeTime));
            
            this._behaviourManager.RemoveBehaviourFlag(BehaviourFlag.TRADE);
            this._sheepController.StartSheep();
            this._behaviourManager._animator.AnimationCompleted -= SheepAnimationCompletedCallback;
            this._behaviourManager._controller.enabled = true;
            GameUtil.EventManager.FireEvent(GameEventType.SHEEP_SHEARED);
        }
    }

    IEnumerator SpawnFadingWool(float fadetime)
    {
        // Spawned at the sheep's position and mirrored on x when the sheep faces left.
        this._spawnedWool = Instantiate(_sheepWool, _behaviourManager.transform.position, Quaternion.identity);
        if (this._behaviourManager.lastActiveDirection.x < 0)
        {
            this._spawnedWool.transform.localScale = new Vector2(-1 * this._spawnedWool.transform.localScale.x, this._spawnedWool.transform.localScale.y);
        }
        PaletteSwap[] childPaletteSwaps = this._spawnedWool.GetComponentsInChildren<PaletteSwap>();
        foreach (var swap in childPaletteSwaps)
        {
            // Each child gets its own copy of this sheep's swap list, so the wool colors match the
            // sheep without sharing one list instance.
            swap._paletteSwaps = new List<ColorSwap>(_paletteSwap._paletteSwaps);
            swap.OnValidate();
        }

        RenderingLayerMaskUpdater.SetupFor(this._spawnedWool, false, false);
        var sprites = _spawnedWool.GetComponentsInChildren<tk2dSprite>();
        // Draws the first sprite one step above the sheep's sorting group; this needs a
        // SortingGroup among the parents and at least one sprite.
        sprites[0].SortingOrder = _behaviourManager.GetComponentInParent<UnityEngine.Rendering.SortingGroup>().sortingOrder + 1;

        this._spawnedWool.SetActive(true); // doing it later here so the sorting order is correct and gets applied to all wool children that already exist

        // The wool stays fully visible for 2 seconds before fading.
        yield return new WaitForSeconds(2f);

        
        float t = fadetime;
        // Alpha falls linearly from 1 toward 0 across fadetime. With a 15-second fade, alpha is
        // about 0.6 after 6 seconds.
        while (t > 0)
        {
            t -= Time.deltaTime;
            foreach (var spr in sprites)
            {
                var col = spr.color;
                col.a = t / fadetime;
                spr.color = col;
            }
            yield return null;
        }

        // Destroyed once the fade ends; OnDisable covers the case where the fade is interrupted.
        Destroy(this._spawnedWool);
        yield return null;
    }

    private void EnableObjects()
    {
        // Only objects not already active are changed, and DisableObjects mirrors this.
        foreach (var i in this._objectsToEnableOnCollect)
        {
            if (!i.activeSelf)
            {
                i.SetActive(true);
            }
        }
    }

    private void DisableObjects()
    {
        foreach (var i in this._objectsToDisableOnCollect)
        {
            if (i.activeSelf)
            {
                i.SetActive(false);
            }
        }
    }


}
