/*
 * Holds an image and two object references for one decoration entry, with no behavior.
 */
using UnityEngine;
using Rewired;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class BoatDecorationDisplayComponent : DisplayComponent
{
    public Image _sprite;
    public GameObject _canBuild;
    public GameObject _built;
}
