using UnityEngine;
using tk2dRuntime.TileMap;
using Sirenix.OdinInspector;

/// <summary>
/// Runs in edit mode so that Reset, OnValidate and OnEnable also sort in the editor.
/// </summary>
[ExecuteInEditMode]
public class SpriteSortLocationStatic : SpriteSortLocation
{
    /// <summary>
    /// Never cleared, so the resort on visibility happens only the first time the renderer becomes
    /// visible.
    /// </summary>
    private bool _hasBeenSorted = false;

    private void Reset()
    {
        _offsetAttachPoint = "SortLocation";
        _sprite = GetComponent<tk2dSprite>();
        HandleSpriteChanged(_sprite);
    }
    private void OnValidate()
    {
        tk2dSprite sprite = GetComponent<tk2dSprite>();
        // Only refreshes the reference here. No resort happens until HandleSpriteChanged or
        // OnEnable runs.
        if (sprite != _sprite)
        {
            _sprite = sprite;
        }
    }

    private void OnBecameVisible()
    {
        if (!_hasBeenSorted)
        {
            HandleSpriteChanged(_sprite); // Since the sorting location might not have been set when this object was Enabled, run HandleSpriteChanged just to be safe
            base.LateUpdate();
            _hasBeenSorted = true;
        }
    }


    protected override void OnEnable()
    {
        base.OnEnable();

        base.LateUpdate(); // Since this is rarely used on moving objects, sort it as soon as it's enabled so we don't call the expensive LateUpdate method every frame
    }

    protected override void HandleSpriteChanged(tk2dBaseSprite spr) // When changed manually in the editor, resort
    {
        base.HandleSpriteChanged(spr);

        // LateUpdate is overridden to do nothing, so sorting must call the base version
        // explicitly.
        base.LateUpdate();
    }

    protected override void LateUpdate() // Purposefully do nothing so that the SpriteSortLocation method is never fired
    {
    }
}
