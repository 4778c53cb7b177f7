/*
 * For each source clip whose name the target library lacks, adds a copy to the target. The copy's
 * frames show the sprites of the target's _fillAnimation clip, cycled in order. If the target has
 * no clip by that fill name, nothing is changed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tk2dCopySpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimation _sourceAnimation;
	public tk2dSpriteAnimation _targetAnimation;
	public string _fillAnimation;

	private void Copy()
	{
		List<tk2dSpriteAnimationClip> targetClips = new List<tk2dSpriteAnimationClip>(_targetAnimation.clips);
		tk2dSpriteAnimationClip fillClip = targetClips.Find((tk2dSpriteAnimationClip p) => p.name == _fillAnimation);
		if (fillClip == null)
		{
			return;
		}
		tk2dSpriteAnimationClip[] clips = _sourceAnimation.clips;
		foreach (tk2dSpriteAnimationClip sourceClip in clips)
		{
			tk2dSpriteAnimationClip targetClip = targetClips.Find((tk2dSpriteAnimationClip p) => p.name == sourceClip.name);
			if (targetClip == null)
			{
				tk2dSpriteAnimationClip newClip = new tk2dSpriteAnimationClip(sourceClip);
				for (int i = 0; i < newClip.frames.Length; i++)
				{
					// Fill frames wrap around: a copied clip of 6 frames with a 4-frame fill clip
					// takes fill frames 0, 1, 2, 3, 0, 1.
					int target = i % fillClip.frames.Length;
					newClip.frames[i].spriteCollection = fillClip.frames[target].spriteCollection;
					newClip.frames[i].spriteId = fillClip.frames[target].spriteId;
				}
				targetClips.Add(newClip);
			}
		}
		// The list is a copy of the clip array, so the new clips reach the library only through
		// this assignment.
		_targetAnimation.clips = targetClips.ToArray();
	}
}
