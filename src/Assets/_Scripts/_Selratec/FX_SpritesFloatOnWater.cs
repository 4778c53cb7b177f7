using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds a floating effect to sprites, simulating how they would float on the surface of the water.
/// </summary>
public class FX_SpritesFloatOnWater : MonoBehaviour
{
    //must have at least one sprite as child
    public GameObject _target;

    //Individual period for X and Y
    public float _swaySpeedX;
    public float _swaySpeedY;
    //Individual Amplitudes for X and Y
    public float _swayAmountX;
    public float _swayAmountY;

    public float _rotationSwayAmount;

    //Additional multipliers to make sprites slightly unique from each other, making it look more natural
    public float _globalXMultiplier;
    public float _globalYMultiplier;
    public float _globalRMultiplier;

    //internal timers for easy contain values between 0.0f and 1.0f
    private float _timerX;
    private float _timerY;
    private float _timerR;

    private List<Vector3> _spriteInitialPositions;
    private List<Transform> _spriteTransforms;

    // Start is called before the first frame update
    void Start()
    {
    }

    void OnEnable()
    {
        //this function is called to initialize sprite positions properly
        SpriteRenderer[] childSprites = _target.GetComponentsInChildren<SpriteRenderer>();

        // Lists are allocated once and then reused on later enables.
        if (_spriteTransforms == null)
            _spriteTransforms = new List<Transform>(childSprites.Length);
        if (_spriteInitialPositions == null)
            _spriteInitialPositions = new List<Vector3>(childSprites.Length);

        //clearing lists every OnEnable call is important, as list size can change over time.
        _spriteTransforms.Clear();
        _spriteInitialPositions.Clear();

        // GetComponentsInChildren also returns a SpriteRenderer on _target itself and on nested
        // children at any depth.
        foreach (var childSprite in childSprites)
        {
            _spriteTransforms.Add(childSprite.transform); //circumvent some nasty GetComponent calls in Update() this way.
            _spriteInitialPositions.Add(childSprite.transform.localPosition);
        }
    }

    // Update is called once per frame
    void Update()
    {
        //Lerp position based on internal Sin timers
        _timerX = Mathf.Repeat(_timerX + Time.deltaTime * _swaySpeedX, 1.0f);
        _timerY = Mathf.Repeat(_timerY + Time.deltaTime * _swaySpeedY, 1.0f);
        // The rotation timer advances from _timerX at the X speed, so rotation follows the X
        // phase.
        _timerR = Mathf.Repeat(_timerX + Time.deltaTime * _swaySpeedX, 1.0f);

        // Relies on OnEnable having filled both lists in the same order.
        for (int i = 0; i < _spriteTransforms.Count; i++)
        {
            var aProgress = new Vector3(0.0f, 0.0f, 0.0f);

            //input as radians (Mathf.Deg2Rad)
            aProgress.x = Mathf.Sin(_spriteInitialPositions[i].x * _globalXMultiplier * 0.01745329252f + _timerX * 360.0f * 0.01745329252f) * _swayAmountX;
            aProgress.y = Mathf.Sin(_spriteInitialPositions[i].y * _globalYMultiplier * 0.01745329252f + _timerY * 360.0f * 0.01745329252f) * _swayAmountY;
            // The offset is added to the stored rest position, so the sway never accumulates
            // drift.
            _spriteTransforms[i].localPosition = _spriteInitialPositions[i] + aProgress;

            // Uses world x after this frame's sway, so the rotation phase shifts slightly as the
            // sprite moves.
            _spriteTransforms[i].localRotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Sin((_spriteTransforms[i].position.x * _globalRMultiplier * 0.01745329252f + _timerR * 360.0f * 0.01745329252f)) * _rotationSwayAmount);
        }
    }
}
