using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using tk2dRuntime.TileMap;

/// <summary>
/// Advanced collider script that allows the synchronization of multiple colliders to the sprite collision data. 
/// Also allows to specify extra behaviours ad multiple prefabs colliders default parenting and collider layers.
/// </summary>
public class AdvancedCollider : MonoBehaviour 
{
	/// <summary>
	/// Rules for colliders to instantiate a specific prefab as the parent of the colliders.
	/// </summary>
	[System.Serializable]
	public class ColliderRule
	{
		/// <summary>
		/// The name of the collider as defined in the sprite collision data.
		/// </summary>
		public string _name;
		/// <summary>
		/// Is the collider a trigger?
		/// </summary>
		public bool _isTrigger;
		/// <summary>
		/// The prefab that the collider will use a parent. This is typically done when we use other monobheavio scripts that require 
		/// a collider as parent.
		/// </summary>
		public GameObject _prefabToUse;
		/// <summary>
		/// Select a layer that will override the default one provided by this script. Undefined will allow cascade to default.
        /// ex : When we want multiple colliders on different layers.
        /// </summary>
        public LayerType _layerOverride = LayerType.UNDEFINED;
	}


	/// <summary>
	/// Open sprite to allow for syncing between animations. Useful if the sprite is being modified by an animation.
	/// </summary>
	public List<tk2dSprite> _syncedSprites = new List<tk2dSprite>();
	/// <summary>
	/// A list of rules to apply for the collider's specific behaviours.
	/// </summary>
	public List<ColliderRule> _colliderRules;
	/// <summary>
	/// The main sprite that we need to synchronize the colliders from.
	/// </summary>
	public tk2dSprite _sprite;
	/// <summary>
	/// If set to false, ex : procedural colliders will be created. Otherwise, collider will only take the name provided by collider rules.
	/// </summary>
	public bool _disableColliderWithoutRule;
	/// <summary>
	/// The default layer that the colliders will be on if not overdefined.
	/// </summary>
	public LayerType _collisionLayer;

	/// <summary>
	/// Pool of colliders per definition name. One name can hold several colliders, of different
	/// types, when a sprite repeats that name.
	/// </summary>
	private Dictionary<string, List<ColliderInfo>> _colliders = new Dictionary<string, List<ColliderInfo>>();
    /// <summary>
    /// One group object per definition name, parenting that name's colliders. It is active only
    /// while at least one of its colliders is used.
    /// </summary>
    private Dictionary<string, GameObject> _colliderGroups = new Dictionary<string, GameObject>();

	//Used to check if we need to resync pool
	private MeshRenderer _renderer;
	/// <summary>
	/// Snapshot of the main sprite's state at the last resync. Synced sprites are not watched, so a
	/// change only in them does not trigger a resync.
	/// </summary>
	private int _lastId;
	private bool _lastFlip;
	private tk2dSpriteCollectionData _lastCollection;
	private bool _lastRendererEnabled;
	private List<tk2dSprite> _collisionSprites;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () 
	{
		// The renderer is looked up in the main sprite's children.
		_renderer = _sprite.GetComponentInChildren<MeshRenderer>();
		_lastId = _sprite.spriteId;
		_lastFlip = _sprite.FlipX;
		_lastCollection = _sprite.Collection;
		_lastRendererEnabled = _renderer.enabled;
		// The main sprite is processed after the synced sprites.
		_collisionSprites = new List<tk2dSprite>( _syncedSprites );
		_collisionSprites.Add( _sprite );
		UpdateColliders();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void LateUpdate () 
	{
		// LateUpdate runs after every Update, so sprite changes made by animation this frame are
		// already visible here.
		if (_sprite.spriteId != _lastId || _sprite.FlipX != _lastFlip || _sprite.Collection != _lastCollection || _renderer.enabled != _lastRendererEnabled )
		{
			UpdateColliders();
		}
	}

	/// <summary>
	/// Updates the collider.
	/// </summary>
	void UpdateColliders ()
	{
		//Reset all the collider statuses
		foreach (KeyValuePair<string, List<ColliderInfo>> group in _colliders)
		{
			// Everything starts unused. Any collider not claimed again in this pass is deactivated
			// below.
			foreach (ColliderInfo c in group.Value)
			{
				c.isUsed = false;
			}
		}
		
		//We check for each sprite
		foreach (tk2dSprite sprite in _collisionSprites)
		{
            // Inactive, hidden or zero-scaled sprites contribute no colliders.
            if ( sprite.gameObject.activeSelf && sprite.CachedRenderer.enabled && sprite.scale.x != 0 && sprite.scale.y != 0 )
			{
				//For each collider defined
				for (int i = 0; i < sprite.CurrentSprite.customColliders.Length; i++)
				{
					tk2dSpriteColliderDefinition definition = sprite.CurrentSprite.customColliders[i];
					//Prevent to create collider or set them on colliders that are not defined
					if ( _disableColliderWithoutRule && _colliderRules.FirstOrDefault( colliderRule => colliderRule._name == definition.name ) == null )
					{
						continue;
					}

					//Get our collider representation to affect
                    ColliderInfo cinfo = GetCollider( definition );
					//Update the size according to the collider type
                    if ( definition.type == tk2dSpriteColliderDefinition.Type.Box ) 
					{
                        (cinfo.collider as BoxCollider2D).size = new Vector2( Mathf.Abs(definition.Size.x), Mathf.Abs(definition.Size.y) );
					}
                    else if (definition.type == tk2dSpriteColliderDefinition.Type.Circle) 
					{
                        (cinfo.collider as CircleCollider2D).radius = definition.Radius;
					}

					//Update the position of the collider
                    Vector2 adjustedColliderPosition = sprite.CurrentSprite.customColliders[i].origin;
                    // A negative scale mirrors the origin. For example, origin (2,1) with scale
                    // (-1,1) gives (-2,1).
                    adjustedColliderPosition = Vector2.Scale( adjustedColliderPosition, sprite.scale );
                    cinfo.collider.gameObject.transform.localPosition = adjustedColliderPosition;

                    //Update the rotation of the collider
                    bool flipX = sprite.FlipX;
                    // A negative texel size marks sprite data that is itself flipped. XOR combines
                    // it with the sprite's own flip flag.
                    flipX ^= sprite.CurrentSprite.texelSize.x < 0;
                    bool flipY = sprite.FlipY;
                    flipY ^= sprite.CurrentSprite.texelSize.y < 0;
                    // One flipped axis reverses the rotation direction, and two flips cancel out.
                    cinfo.collider.gameObject.transform.localRotation = Quaternion.AngleAxis( definition.angle, ( flipY ^ flipX ) ? Vector3.back : Vector3.forward );

					//We flag the collider as being used
					cinfo.isUsed = true;
				}
			}
		}

		//Set the gameObjects status to active or disable depending on the state of their colliders
		foreach (KeyValuePair<string, List<ColliderInfo>> group in _colliders)
		{
			bool isEnabled = false;
			foreach (ColliderInfo c in group.Value)
			{
				c.collider.gameObject.SetActive ( c.isUsed );
				isEnabled |= c.isUsed;
			}
			// Every key in _colliders has a group, because SetupCollider creates the group when
			// the first collider of that name is added.
			_colliderGroups[group.Key].SetActive ( isEnabled );
		}


		// Refreshed after the resync, so LateUpdate compares against the state just applied.
		_lastId = _sprite.spriteId;
		_lastFlip = _sprite.FlipX;
		_lastCollection = _sprite.Collection;
		_lastRendererEnabled = _renderer.enabled;
	}

	/// <summary>
	/// Creates the game object based on the desired arguments.
	/// </summary>
	/// <returns>The game object.</returns>
	/// <param name="name">The Name of the gameObject.</param>
	/// <param name="model">The model we want to use. Usually if there's an event associated with the collider.</param>
	/// <param name="parent">The parent of this gameObject.</param>
	/// <param name="hasDamageOnCollide">If set to <c>true</c> has damage on collide and we relay trigger events to the base.</param>
	/// <param name="layer">Layer to use.</param>
	GameObject CreateGameObject( string name, GameObject model, Transform parent, bool hasDamageOnCollide, LayerType layer )
	{
		GameObject obj = ( model != null ) ? GameObject.Instantiate( model ) : new GameObject();
		obj.name = name;
		// The local transform is reset after parenting, so the object sits at the parent's origin
		// with unit scale.
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.transform.localRotation = Quaternion.identity;
        // The LayerType value is used directly as the Unity layer index.
        obj.layer = (int)layer;
        if ( hasDamageOnCollide ) 
		{
            // Requires a parent, because the relay targets the parent object.
            obj.AddComponent<RelayTriggerToBaseOnCollide>().relayTarget = parent.gameObject;
		}
		return obj;
	}

	/// <summary>
	/// Defines a collider representation.
	/// </summary>
	class ColliderInfo
	{
        public Collider2D collider;
        /// <summary>
        /// Kept so pooled colliders are reused only for definitions of the same type.
        /// </summary>
        public tk2dSpriteColliderDefinition.Type type;
		public bool isUsed;
	}

	/// <summary>
	/// Gets a collider representation that is not used and same type in the sprite definitions
	/// </summary>
	/// <returns>The collider.</returns>
	/// <param name="definition">The definition of the collider from the sprite information.</param>
	ColliderInfo GetCollider( tk2dSpriteColliderDefinition definition )
	{
		if (!_colliders.ContainsKey( definition.name ))
		{
			_colliders.Add( definition.name, new List<ColliderInfo>() );
		}

		// Reuses the first unused collider of the same type. A name that repeats within a pass, or
		// that changes type, grows the pool.
		ColliderInfo info = _colliders[ definition.name ].Find( c => !c.isUsed && definition.type == c.type );

		if ( info == null )
		{
			// New colliders come back already marked as used.
			info = SetupCollider( definition );
		}
		return info;
	}

    /// <summary>
    /// Sets up a new collider representation for the sprite's definition
    /// </summary>
    /// <returns>The collider.</returns>
    /// <param name="definition">The definition of the collider from the sprite information.</param>
    ColliderInfo SetupCollider( tk2dSpriteColliderDefinition definition )
	{
        // Null when no rule carries this name.
        ColliderRule colliderRule = _colliderRules.Find( e => e._name == definition.name );
		GameObject group;
		if ( !_colliderGroups.ContainsKey( definition.name ) )
		{
			// The group uses the rule's prefab if there is one, sits under the main sprite on the
			// DEFAULT layer, and gets no relay.
			group = CreateGameObject( definition.name, colliderRule != null ? colliderRule._prefabToUse : null, _sprite.transform, false, LayerType.DEFAULT );
			_colliderGroups.Add( definition.name, group );
		}
		else
		{
			group = _colliderGroups[ definition.name ];
		}

		// An override below zero falls back to _collisionLayer.
		LayerType overriddenLayerType = colliderRule != null && colliderRule._layerOverride >= 0 ? colliderRule._layerOverride : _collisionLayer;
        // A relay is added only when the rule's prefab has a BaseOnCollide, so the group can
        // receive forwarded trigger events.
        bool hasDamageOnCollideOverride = colliderRule != null && colliderRule._prefabToUse != null ? colliderRule._prefabToUse.GetComponent<BaseOnCollide>() != null : false;

        GameObject newInstance = CreateGameObject( "Collider" + definition.name, null, group.transform, hasDamageOnCollideOverride, overriddenLayerType );
        // Only Box and Circle definitions get a collider component.
        if ( definition.type == tk2dSpriteColliderDefinition.Type.Box ) 
		{
			newInstance.AddComponent<BoxCollider2D>();
		}
        else if ( definition.type == tk2dSpriteColliderDefinition.Type.Circle ) 
		{
			newInstance.AddComponent<CircleCollider2D>();
		}
		ColliderInfo info = new ColliderInfo();
		info.collider = newInstance.GetComponent<Collider2D>();
		info.isUsed = true;
		info.type = definition.type;

		if ( colliderRule != null )
		{
			// Without a rule, the component keeps its default trigger setting.
			info.collider.isTrigger = colliderRule._isTrigger;
		}

		// The key exists because GetCollider creates it before calling here.
		_colliders[ definition.name ].Add( info );

		return info;
	}

	/// <summary>
	/// Resets the colliders list. This will cause AdvancedCollider to create new colliders and destroy the old ones
	/// to match with the current sprite
	/// </summary>
	public void ResetColliders()
	{
		// Destroying a group also destroys its colliders, and Destroy takes effect at the end of
		// the frame. New colliders are built at the next resync, which happens only after a
		// watched state changes.
		foreach(var group in _colliderGroups.Values)
		{
			Destroy(group);
		}
		_colliders.Clear();
		_colliderGroups.Clear();
	}
}
