/*
 * Recolours groups of Unity and tk2d sprites to the colour that GameUtil.tagColorChanges returns
 * for each group's tag. The component is registered with GameUtil.UpdateManager only while
 * enabled. ManagedUpdate sets the colour of each non-null sprite from its pair's tag, cast to an
 * int.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class TagColorChange : MonoBehaviour
{
    public List<SpriteTagPair> _spriteTagPair = new List<SpriteTagPair>();

    private void OnEnable() 
    {
        GameUtil.UpdateManager.RegisterTagColorChange(this);
    }
    
    private void OnDisable()
    {
        GameUtil.UpdateManager.UnregisterTagColorChange(this);
    }

    public void ManagedUpdate()
    {
        foreach(SpriteTagPair stp in _spriteTagPair)
        {
            for(int i=0; i < stp.sprites.Length; ++i)
            {
                if(stp.sprites[i] != null)
                {
                    stp.sprites[i].color = GameUtil.tagColorChanges.GetColor((int) stp.tag);
                }
            }

            for(int i=0; i < stp.tkdSprites.Length; ++i)
            {
                if(stp.tkdSprites[i] != null)
                {
                    stp.tkdSprites[i].color = GameUtil.tagColorChanges.GetColor((int) stp.tag);
                }
            }
        }
    }
}

/// <summary>
/// One tag shared by both sprite arrays; null entries in either array are skipped.
/// </summary>
[System.Serializable]
public class SpriteTagPair
{
    public SpriteRenderer[] sprites;
    public tk2dBaseSprite[] tkdSprites;
    public ColorChangeTag tag;
}
