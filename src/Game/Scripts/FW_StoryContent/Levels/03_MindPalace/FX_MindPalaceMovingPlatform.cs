/*
 * Makes a platform appear or vanish by fading its sprites and switching its 2D colliders. Reveal
 * and Hide raise events and particles, then call RevealNow or HideNow either at once or after a
 * delay. Those two methods set a visibility target, and Update eases the sprite alpha toward it
 * each frame through a curve. The alpha is also scaled by a phased-view factor from SetPhasedView.
 * Colliders turn on at once on reveal and turn off a short delay after a hide unless the platform
 * has been revealed again by then.
 */
using UnityEngine;
using UnityEngine.Events;


public class FX_MindPalaceMovingPlatform : MonoBehaviour
{
    public float _transitionSpeed = 2;
    public float _delayBeforeDisablingCollider = 0.25f;
    public UnityEvent _onHide;
    public UnityEvent _onReveal;

    public bool _dontHideOnStart;

    public bool _activated;
    
    public Transform _spriteTransform;
    SpriteRenderer[] _sprites;

    public Transform _colliders;
    Collider2D[] _collider;

    public UnityEvent _onPlayerEnterTrigger;

    /// <summary>
    /// Only ever 0 or 1; it is the target that Update moves _materialTransitionValue toward.
    /// </summary>
    float _isVisible;
    float _materialTransitionValue = 0;
    public AnimationCurve _materialTransitionCurve;
    float _flicker;
    
    public float _transitionInTime;
    public float _transitionOutTime;

    public ParticleSystem _fadeInParticles;
    public ParticleSystem _fadeOutParticles;

    void Awake()
    {
        _isVisible = 1;
        _sprites = _spriteTransform.GetComponentsInChildren<SpriteRenderer>();
        _collider = _colliders.GetComponentsInChildren<Collider2D>();
        // Since the transition value also starts at 0, the platform begins hidden with no visible
        // fade.
        if (!_dontHideOnStart)
            HideNow();
    }

    float _phasedViewGoal;
    float _phasedViewValue;
    void Update()
    {
        // Both values move at the same rate: a speed of 2 goes from 0 to 1 in 0.5 s.
        _phasedViewValue = Mathf.MoveTowards(_phasedViewValue, _phasedViewGoal, _transitionSpeed * Time.deltaTime);
        
        _materialTransitionValue = Mathf.MoveTowards(_materialTransitionValue, _isVisible, _transitionSpeed * Time.deltaTime);

        for (int i = 0; i < _sprites.Length; i++)
        {
            Color targetColor = _sprites[i].color;
            // Lerp from 0 multiplies the curve value by the phased factor: a curve value of 0.8 at
            // phase 0.5 gives alpha 0.4. The phase goal defaults to 0, so sprites stay invisible
            // until SetPhasedView raises it.
            targetColor.a = Mathf.Lerp(0, _materialTransitionCurve.Evaluate(_materialTransitionValue) + _flicker,  _phasedViewValue) ;
            _sprites[i].color = targetColor;
        }
    }

    public void TriggerEntered()
    {
        // Fires only on the first call; nothing here clears _activated.
        if (!_activated)
        {
            _activated = true;
            _onPlayerEnterTrigger.Invoke();
        }
    }

    public void Hide()
    {
        // Cancels a pending delayed reveal so that the later call wins.
        CancelInvoke(nameof(RevealNow));
        _onHide.Invoke();
        
        if(_fadeOutParticles != null)
            _fadeOutParticles.Play();
        
        if (Mathf.Approximately(_transitionOutTime, 0))
        {
            HideNow();
            return;
        }

        Invoke(nameof(HideNow), _transitionOutTime);
    }

    public void HideNow()
    {
        CancelInvoke(nameof(RevealNow));

        // The delayed call checks _isVisible, so a reveal in between keeps the colliders on.
        Invoke(nameof(DisableCollider), _delayBeforeDisablingCollider);

        _isVisible = 0;


    }

    public void DisableCollider()
    {
        if (_isVisible > 0)
            return;

        for (int i = 0; i < _collider.Length; i++)
        {
            _collider[i].enabled = false;
        }
    }

    public void Reveal()
    {
        CancelInvoke(nameof(HideNow));

        _onReveal.Invoke();
        if(_fadeInParticles != null)
            _fadeInParticles.Play();
        
        if (Mathf.Approximately(_transitionInTime, 0))
        {
            RevealNow();
            return;
        }

        Invoke(nameof(RevealNow), _transitionInTime);
    }

    public void RevealNow()
    {
        // A pending DisableCollider is not cancelled, but it returns early because _isVisible is
        // 1.
        CancelInvoke(nameof(HideNow));

        for (int i = 0; i < _collider.Length; i++)
        {
            _collider[i].enabled = true;
        }

        _isVisible = 1;


    }
    
    public void Toggle()
    {
        // The exact comparison holds because only 0 and 1 are ever assigned. It tests the target,
        // not the fade currently on screen.
        if (_isVisible == 1)
            Hide();
        else
            Reveal();
    }

    public void SetPhasedView(float v)
    {
        _phasedViewGoal = v;
    }
}
