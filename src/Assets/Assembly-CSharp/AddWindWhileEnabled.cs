/*
 * Adds _wind to the global GameUtil.Wind total only while enabled.
 */
using UnityEngine;

public class AddWindWhileEnabled : MonoBehaviour
{
  public float _wind;

  private void OnEnable()
  {
    GameUtil.Wind += this._wind;
  }

  private void OnDisable()
  {
    GameUtil.Wind -= this._wind;
  }
}
