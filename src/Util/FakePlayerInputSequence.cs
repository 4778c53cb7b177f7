/*
 * Declares a button input, a direction input and a duration, plus private stage and timer state.
 */
using UnityEngine;

public class FakePlayerInputSequence : SequentiableBehaviour
{
    public InputType _buttonInput = InputType.NONE;
    public Vector2 _directionInput;
    public float _time;

    private int _stage = 0;
    private float _timer = 0;
}
