/*
 * Makes this tk2d sprite follow a leader sprite by showing the frame of the same name, optionally
 * prefixed, from a matching collection. LateUpdate resyncs only when the leader's id, FlipX or
 * collection changes, or when its renderer has gone off. UpdateSprite then resolves the matching
 * collection, caching it per leader collection, and sets the frame, flips, optional sorting and
 * optional local x mirror. It hides this renderer when there is no match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Serialization;

public class SyncTk2dSprite : MonoBehaviour {
	public List<tk2dSpriteCollectionData> _possibleData = new List<tk2dSpriteCollectionData>();
	public string _requiredPrefix = String.Empty;
	public tk2dBaseSprite _leaderSprite;	
	public bool _keepLastValidFrame;
	
	public ForcedDataMatch[] _forcedDataMatchs;
	
	public bool _alsoFlipLocalPosition;
	
	public bool _dynamicallyChangeSorting;
	[OdinSerialize, Tooltip( "Will use recolorGroup in tk2dSprite as key" )] 
	public ChangeSortingOrder[] _dynamicSortingOrders;
	
	private tk2dBaseSprite _sprite;
	private MeshRenderer _renderer;
	private int _lastId;	
	private bool _lastFlip;
	private tk2dSpriteCollectionData _lastCollection;
	private float _initialLocalXPosition;
	
	/// <summary>
	/// Maps each leader collection to the collection to follow. It is filled from forced matches in
	/// Start and by lookup on first use, and null results are cached too.
	/// </summary>
	private Dictionary<tk2dSpriteCollectionData, tk2dSpriteCollectionData> _dataMatch = new Dictionary<tk2dSpriteCollectionData, tk2dSpriteCollectionData>();

	private int _initialSortingLayer;
	private int _initialSortingOrder;

	[Serializable]
	public struct ChangeSortingOrder{
		public string recolorGroup;
		public string sortingLayer;
		public int sortingOrder;
	}

	[Serializable]
	public struct ForcedDataMatch{
		public tk2dSpriteCollectionData from;
		public tk2dSpriteCollectionData to;
	}
	
	void Start () {
		_sprite = GetComponent<tk2dBaseSprite>();
		// These two cached values are put back in UpdateSprite when no recolor group entry
		// matches.
		_initialSortingLayer = _sprite.CachedRenderer.sortingOrder;
		_initialSortingOrder = _sprite.CachedRenderer.sortingLayerID;
		
		_renderer = _sprite.GetComponentInChildren<MeshRenderer>();
		_possibleData.RemoveAll( d => d == null );
		_initialLocalXPosition = _sprite.transform.localPosition.x; 
		
		if( _forcedDataMatchs != null ) {
			for( int i = 0; i < _forcedDataMatchs.Length; i++ ) {
				if( _forcedDataMatchs[i].from != null && _forcedDataMatchs[i].to != null ) {
					_dataMatch.Add( _forcedDataMatchs[i].from , _forcedDataMatchs[i].to );
				}
			}
		}
		
		if( _leaderSprite != null ) {
			UpdateSprite( _leaderSprite );
		}

		// Reset after the first sync so the next LateUpdate sees a changed id and syncs again.
		_lastId = -1;

		foreach( tk2dSpriteCollectionData data in _possibleData ) {
			data.Init();
		}
	}
	
	void LateUpdate() {
		if( _leaderSprite != null ) {
			if( !_leaderSprite.isSpriteDirty ) {
				if( _leaderSprite.spriteId != _lastId || _leaderSprite.FlipX != _lastFlip || 
					_leaderSprite.Collection != _lastCollection || 
					!_leaderSprite.GetComponent<MeshRenderer>().enabled && _renderer.enabled
					) {
					UpdateSprite( _leaderSprite );
				}
			}
		}
	}
	
	void UpdateSprite( tk2dBaseSprite leaderSprite ) {
		// An inactive or hidden leader hides this sprite and returns before the last-seen values
		// are stored, so a later change is still detected.
		if( !_leaderSprite.gameObject.activeInHierarchy || !_leaderSprite.GetComponent<MeshRenderer>().enabled ){
			_renderer.enabled = false;
			return;
		}
		
		tk2dSpriteCollectionData data;
		
		if( _dataMatch.ContainsKey( _leaderSprite.Collection ) ) {
			data = _dataMatch[ _leaderSprite.Collection ];
		} else {
			// Takes the first candidate whose name starts with the leader collection's name; for
			// example, leader "Hero" matches "HeroShadow".
			data = _possibleData.FirstOrDefault( d => d.spriteCollectionName.StartsWith( _leaderSprite.Collection.spriteCollectionName ) );
			_dataMatch.Add( _leaderSprite.Collection , data );
		}

		if( data != null ) {
			// Looks up the leader's current frame name, with the prefix when one is set; -1 means
			// no such sprite.
			int dataId = data.GetSpriteIdByName( ( _requiredPrefix != string.Empty ? _requiredPrefix + _leaderSprite.CurrentSprite.name : _leaderSprite.CurrentSprite.name ) , -1 );
			if( dataId != -1 ) {
				_renderer.enabled = true;
				_sprite.SetSprite( data , dataId );
				// Sorting comes from the first entry whose recolorGroup equals the new sprite's;
				// with no match, the cached initial values are restored.
				if( _dynamicallyChangeSorting ) {				
					string recolorGroup = _sprite.CurrentSprite.recolorGroup;
					bool changed = false;

					for( int i = 0; i < _dynamicSortingOrders.Length; i++ ) {
						if( _dynamicSortingOrders[i].recolorGroup == recolorGroup ) {
							_sprite.CachedRenderer.sortingOrder = _dynamicSortingOrders[i].sortingOrder;
							_sprite.CachedRenderer.sortingLayerName = _dynamicSortingOrders[i].sortingLayer;
							changed = true;
							break;
						}
					}
					if( !changed ) {
						_sprite.CachedRenderer.sortingOrder = _initialSortingLayer;
						_sprite.CachedRenderer.sortingLayerID = _initialSortingOrder;
					}
				}
				_sprite.FlipX = _leaderSprite.FlipX;
				_sprite.FlipY = _leaderSprite.FlipY;				
			} else if( !_keepLastValidFrame ) {
				_renderer.enabled = false;
			}
		} else {
			_renderer.enabled = false;
		}
		// Recorded even when no frame was found, so LateUpdate does not retry the same leader
		// state every frame.
		_lastId = _leaderSprite.spriteId;
		_lastFlip = _leaderSprite.FlipX;
		_lastCollection = _leaderSprite.Collection;
		if( _alsoFlipLocalPosition ) {
			Vector3 newPos = _sprite.transform.localPosition;
			// Mirrors the starting x offset while the leader is flipped; for example, initial x
			// 0.5 becomes -0.5.
			newPos.x = _lastFlip ? -_initialLocalXPosition : _initialLocalXPosition;
			_sprite.transform.localPosition = newPos;
		}
	}
}
