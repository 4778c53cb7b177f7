using System.Collections.Generic;
using UnityEngine;

// Piece showing a set of sprites; the subclass decides how once they are set.
public abstract class BaseMultiSpriteDisplayPiece : MonoBehaviour
{
    public List<Sprite> _sprites = new List<Sprite>();

    protected virtual void OnEnable()
    {
        if (_sprites.Count > 0)
        {
            OnSpritesSet();
        }
    }

    public abstract void OnSpritesSet();
}
