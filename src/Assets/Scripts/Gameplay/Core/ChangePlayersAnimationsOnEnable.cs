/*
 * Swaps the tk2d animation libraries of the player and cat characters while this component is
 * enabled, then puts back the libraries they had when it woke. Awake records the originals, so
 * both characters must exist by then. Disabling restores only the libraries that were replaced,
 * and skips a character whose object is gone.
 */
using UnityEngine;

public class ChangePlayersAnimationsOnEnable : MonoBehaviour
{
    public tk2dSpriteAnimation _newStellaLibrary;
    public tk2dSpriteAnimation _newCatLibrary;

    private tk2dSpriteAnimation _oldStellaLibrary;
    private tk2dSpriteAnimation _oldCatLibrary;

    private void Awake()
    {
        _oldStellaLibrary = GameUtil.PlayerCharacter._animator.Library;
        _oldCatLibrary = GameUtil.CatCharacter._animator.Library;
    }

    private void OnEnable()
    {
        if (_newStellaLibrary != null)
        {
            GameUtil.PlayerCharacter._animator.Library = _newStellaLibrary;
        }
        if (_newCatLibrary != null)
        {
            GameUtil.CatCharacter._animator.Library = _newCatLibrary;
        }
    }

    private void OnDisable()
    {
        if (_newStellaLibrary != null && GameUtil.PlayerCharacter != false)
        {
            GameUtil.PlayerCharacter._animator.Library = _oldStellaLibrary;
        }
        if (_newCatLibrary != null && GameUtil.CatCharacter != false)
        {
            GameUtil.CatCharacter._animator.Library = _oldCatLibrary;
        }
    }
}
