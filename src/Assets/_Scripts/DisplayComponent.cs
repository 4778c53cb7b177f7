/*
 * Holds five UnityEvents for selection states and contains no logic of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class DisplayComponent : MonoBehaviour
{
    public UnityEvent _pressed;
    public UnityEvent _selected;
    public UnityEvent _normal;
    public UnityEvent _disabled;
    public UnityEvent _firstTimeSelected;
}
