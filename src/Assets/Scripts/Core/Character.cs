/*
 * Holds a character's references to its behaviour, animation, physics, inventory, UI and other
 * components, and fills in any left empty by searching its children when the component is reset or
 * wakes. Awake runs that search, then maps every tk2d attach point under the character by name,
 * sets up rendering layer masks for the object, and makes sure a CharacterLerp is present. The
 * sprite's horizontal flip is the only store of facing: the facing properties read it and
 * FaceTowardsPosition writes it. The character counts as busy while either a current or a forced
 * interaction is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    [HideInInspector]
    public Dictionary<string, Transform> _attachPoints = new Dictionary<string, Transform>();

    public CharacterType _characterType;
    public BehaviourManager _behaviourManager;
    public tk2dSpriteAnimator _animator;
    public PhysicsManager _physicsManager;
    public Agenda _agenda;
    public Inventory _inventory;
    public BasePlayerInventoryDisplay _inventoryDisplay;
    public BasePlayerTradeUI _simpleTradeDisplay;
    public BasePlayerTradeUI _simpleTradeDisplaySmall;
    public BasePlayerTradeUI _simpleTradeDisplayQuantity;
    public BasePlayerTradeUI _simpleTradeDisplayQuantitySmall;
    public BasePlayerTradeUI _cookingTradeDisplay;
    public BasePlayerTradeUI _buySellDisplay;
    public CylevoYesNoMenuSelectorPiece _questionAnswerDisplay;
    public AudioManager _audioManager;
    public BaseController _controller;
    public GameObject _everlight;
    public KnockbackBehaviour _knockbackBehaviour;
    public ConversationManager _conversationManager;

    public OutlineRenderZone _outlineRenderZone;

    [Tooltip("The speed that should be used when lerping character to a destination. This should usually be the RunSpeed property")]
    public BalanceDataProperty _locationCorrectionSpeed;

    [Tooltip("The animation that should be played when lerping the character to a destination.")]
    public string _locationCorrectionAnimation;

    public Transform _sitAnchor;
    public CharacterLerp _lerp;
    public bool _dontAjustPositionInBuildMode;
    public bool _saveStateInBuildMode = true;

    public CameraBounds _staticCameraBounds;
    public bool _useMainInventory;

    [HideInInspector]
    public Interaction _currentInteraction;
    [HideInInspector]
    public Interaction _forcedInteraction;

    [HideInInspector]
    public Transform _syncSprites;

    public bool IsBusy {
        // A forced interaction on its own is enough to make the character busy.
        get { return _currentInteraction != null | _forcedInteraction != null; }  
    }

    /// <summary>
    /// Make the character face this position 
    /// This will set the animation direction and update the BehaviourManager
    /// </summary>
    /// <param name="position">World space position</param>
    public void FaceTowardsPosition(Vector2 position, bool faceBackward = false)
    {
        if (_animator == null) { return; } 
        // The dot product with Vector2.left is positive when the target lies to the left, so the
        // character looks left. faceBackward tests against Vector2.right instead, which reverses
        // the result. Example: the character is at x=5 and the target at x=2, not backward, so
        // (-3, y)·(-1, 0) = 3 > 0; it looks left and FlipX becomes true. A target at the same x
        // gives 0 and looks right.
        var lookDir = Vector2.Dot(position - (Vector2)transform.position, faceBackward ? Vector2.right : Vector2.left) > 0 ? Vector2.left : Vector2.right;
        _animator.Sprite.FlipX = (lookDir == Vector2.left);

        if (_behaviourManager != null)
        {
            // Records the same direction on the last behaviour, so behaviour code and the sprite
            // agree on facing.
            _behaviourManager._lastBehaviour.LastActiveDirection = lookDir;
        }
    }

    public bool isFacingRight {
        get
        {
            // With no animator the character counts as facing right.
            if (_animator == null) { return true; }
            return _animator.Sprite.FlipX == false;
        }
    }

    public bool isFacingLeft {
        get {
            return !isFacingRight;
        }
    }

    public void ForceInteraction(Interaction interaction)
    {
        _forcedInteraction = interaction;
    }

    /// <summary>
    /// Fills only references that are still null, so values set in the inspector are kept. Reset
    /// and Awake both call it.
    /// </summary>
    public void AutoCollectComponents()
    {
        if(_behaviourManager == null)
        {
            _behaviourManager = GetComponentInChildren<BehaviourManager>();
        }
        if(_animator == null)        
        {
            _animator = GetComponentInChildren<tk2dSpriteAnimator>();
        }
        if(_physicsManager == null)        
        {
            _physicsManager = GetComponentInChildren<PhysicsManager>();
        }
        if(_agenda == null)        
        {
            _agenda = GetComponentInChildren<Agenda>();
        }
        // Unless the shared inventory is wanted, any assigned inventory is dropped and searched
        // for again among the children, so an inspector value is not kept in that mode.
        if (!_useMainInventory)
        {
            _inventory = null;
        }
        if (_inventory == null)        
        {
            if (_useMainInventory)
            {
                // The shared inventory is found by the MainInventory tag; if no such object
                // exists, the field stays null.
                GameObject go = GameObject.FindGameObjectWithTag("MainInventory");
                _inventory = (go == null) ? null : go.GetComponent<Inventory>();
            }
            else
            {
                _inventory = GetComponentInChildren<Inventory>();
            }            
        }
        if(_inventoryDisplay == null)        
        {
            _inventoryDisplay = GetComponentInChildren<BasePlayerInventoryDisplay>();
        }
        if(_audioManager == null)
        {
            _audioManager = GetComponentInChildren<AudioManager>();
        }
        if(_controller == null)        
        {
            _controller = GetComponentInChildren<BaseController>();
        }
        if(_everlight == null && _animator != null)
        {
            // Everlight is looked up only as a direct child of the animator's transform.
            Transform t = _animator.transform.Find("Everlight");
            if (t != null) { _everlight = t.gameObject; }
        }

        if(_syncSprites == null && _animator != null)
        {
            // SyncSprites is looked up beside the animator, under its parent, so the animator's
            // transform needs a parent here.
            _syncSprites = _animator.transform.parent.Find("SyncSprites");
        }
    }

    public void CollectAttachPoints()
    {
        tk2dSpriteAttachPoint[] apList = GetComponentsInChildren<tk2dSpriteAttachPoint>();
        if(apList.Length == 0) { return; } 
        foreach(tk2dSpriteAttachPoint ap in apList)
        {
            foreach(Transform point in ap.attachPoints)
            {
                _attachPoints[point.gameObject.name] = point;
            }
        }
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, so references are
    /// filled in before play.
    /// </summary>
    private void Reset()
    {
        AutoCollectComponents();
    }

    private void Awake()
    {
        AutoCollectComponents();
        CollectAttachPoints();

        RenderingLayerMaskUpdater.SetupFor(this.gameObject);

        if(_lerp == null)
        {
            // Reuses a CharacterLerp already on this object, or adds one, so _lerp is set once
            // Awake ends.
            if(GetComponent<CharacterLerp>() ? true : false)
            {
                _lerp = GetComponent<CharacterLerp>();
            }
            else
            {
                _lerp = gameObject.AddComponent(typeof(CharacterLerp)) as CharacterLerp;
            }
        }
    }
}
