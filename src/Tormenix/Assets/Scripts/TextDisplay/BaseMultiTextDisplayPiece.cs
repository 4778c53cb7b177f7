using System.Collections.Generic;
using UnityEngine;

// Piece showing a set of texts; the subclass decides how once they are set.
public abstract class BaseMultiTextDisplayPiece : MonoBehaviour
{
    public List<string> _texts = new List<string>();

    protected virtual void OnEnable()
    {
        if (_texts.Count > 0)
        {
            OnTextsSet();
        }
    }

    public abstract void OnTextsSet();
}
