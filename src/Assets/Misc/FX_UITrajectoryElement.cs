/*
 * Animates an element's scale and color by easing each one toward a goal every frame. The base
 * scale eases per axis, an overall multiplier eases toward its own goal, and the color eases
 * toward a target. On top of this runs a sine wiggle on the chosen axes: Wiggle sets it to full
 * strength and it then decays. AnimatedDelete shrinks the scale goal to zero and destroys the
 * object after one second.
 */
using System.Collections;
using UnityEngine;

public class FX_UITrajectoryElement : MonoBehaviour
{
    public SpriteRenderer _spriteRenderer;

    public bool _scaleX, _scaleY;
    public Vector3 _scaleGoal;
    public float _scaleSpeed;

    public bool _wiggleX, _wiggleY;
    public float _wiggleScale;
    public float _wiggleSpeed;
    public float _wiggleFalloffSpeed;
    public bool _affectScaleX, _affectScaleY;

    public Color _colorGoal;
    public float _colorSeekSpeed;

    private float _scaleMult = 1f;
    public float _scaleMultGoal = 1f;
    public float _scaleMultSpeed;

    private Vector3 _scale;
    private float timer = 0;
    private Vector3 _initialScale;
    private float _wiggleAmount;

    private void Awake()
    {
        _initialScale = transform.localScale;
        _scale = _initialScale;
    }

    public void Update()
    {
        timer += Time.deltaTime * _wiggleSpeed;
        // Wiggle strength drops linearly. For example, a falloff of 2 fades a full wiggle out in
        // half a second.
        _wiggleAmount = Mathf.Clamp01(_wiggleAmount - Time.deltaTime * _wiggleFalloffSpeed);

        _scaleMult = Mathf.MoveTowards(_scaleMult, _scaleMultGoal, Time.deltaTime * _scaleMultSpeed);

        if (_scaleX)
        {
            _scale.x = Mathf.MoveTowards(_scale.x, _scaleGoal.x, Time.deltaTime * _scaleSpeed);
        }

        if (_scaleY)
        {
            _scale.y = Mathf.MoveTowards(_scale.y, _scaleGoal.y, Time.deltaTime * _scaleSpeed);
        }

        Vector3 wiggleForce = Vector3.zero;

        if (_wiggleX)
        {
            wiggleForce.x = Mathf.Sin(timer) * _wiggleScale;
        }

        if (_wiggleY)
        {
            wiggleForce.y = Mathf.Sin(timer) * _wiggleScale;
        }

        // Starting from the current scale leaves any axis not flagged by _affectScale unchanged.
        Vector3 finalScale = transform.localScale;

        if (_affectScaleX)
        {
            finalScale.x = (_scale.x + wiggleForce.x * _wiggleAmount) * _scaleMult;
        }

        if (_affectScaleY)
        {
            finalScale.y = (_scale.y + wiggleForce.y * _wiggleAmount) * _scaleMult;
        }

        transform.localScale = finalScale;

        _spriteRenderer.color = Color.Lerp(_spriteRenderer.color, _colorGoal, Time.deltaTime * _colorSeekSpeed);
    }

    public void Wiggle()
    {
        _wiggleAmount = 1;
    }

    public void AnimatedDelete()
    {
        StartCoroutine(DeleteRoutine());
    }

    public IEnumerator DeleteRoutine()
    {
        // Only axes with _scaleX or _scaleY enabled shrink toward zero. Destruction follows one
        // second later whether or not the scale got there.
        _scaleGoal = Vector3.zero;
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
