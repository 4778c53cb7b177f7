/*
 * After updates each frame, copies the source sprite's collection and sprite id onto the target.
 */
using UnityEngine;

public class MimicTk2dSprite : MonoBehaviour {
	public tk2dBaseSprite _source;
	public tk2dBaseSprite _target;
	
	void LateUpdate() {
		_target.Collection = _source.Collection;
		_target.spriteId = _source.spriteId;	
	}
}
