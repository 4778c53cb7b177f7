/*
 * Serializable settings for an alignment indicator, with no behaviour of their own: a size, an x/y
 * position, an always-visible switch, and six guide lines (three horizontal, three vertical). Each
 * line is switched on by a flag in _borders and coloured by the field of the same name in _colors.
 */
using System;
using UnityEngine;

public class AlignmentIndicator : MonoBehaviour
{
  public float width = 1f;
  public float height = 1f;
  [Tooltip("Whether or not the indicator is visible even if not selected")]
  public bool _alwaysVisible;
  public float x;
  public float y;
  public AlignmentIndicator.BorderSelection _borders;
  public AlignmentIndicator.ColorSelection _colors;

  [Serializable]
  public struct BorderSelection
  {
    public bool _topHorizontal;
    public bool _middleHorizontal;
    public bool _bottomHorizontal;
    public bool _leftVertical;
    public bool _middleVertical;
    public bool _rightVertical;
  }

  [Serializable]
  public struct ColorSelection
  {
    public Color _topHorizontal;
    public Color _middleHorizontal;
    public Color _bottomHorizontal;
    public Color _leftVertical;
    public Color _middleVertical;
    public Color _rightVertical;
  }
}
