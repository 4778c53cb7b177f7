/*
 * Base for text that shows a value and flashes a color when it changes. Subclasses hook their
 * listeners and text refresh through the three virtual methods and call ValueChanged. ValueChanged
 * restarts a fade from the gain or loss color back to the starting color.
 */
using UnityEngine;

public class ChangingUIValue : MonoBehaviour
{
    public TMPro.TextMeshPro _text;
    public float _gainFlashTime = 0.3f;
    public Color _gainCurrencyColor;
    public Color _loseCurrencyColor;
    private Color _initialColor;
    private Color _updateColor;
    private float _initialSize;

    bool _isInitialized = false;
    float _updateTimer = 0;

    void Start()
    {
        // Captures the starting color before any flash can change it.
        _initialColor = _text.color;
        _isInitialized = true;
        RegisterListeners();
        UpdateText();
    }

    protected virtual void RegisterListeners()
    {
    }

    protected virtual void UnregisterListeners()
    {
    }

    protected virtual void UpdateText()
    {
    }

    void OnEnable()
    {
        // On first enable OnEnable runs before Start, so this check leaves the first registration
        // to Start and avoids registering twice.
        if(_isInitialized)
        {
            RegisterListeners();
            UpdateText();
        }
    }

    void OnDisable()
    {
        if(_isInitialized)
        {
            UnregisterListeners();
        }
    }

    void Update()
    {
        if(_updateTimer > 0)
        {
            _updateTimer -= Time.deltaTime;
            // Color.Lerp clamps its factor. With 0.3 seconds, at 0.15 left the color is halfway,
            // and once the timer drops below zero it settles on the initial color.
            float percent = _updateTimer / _gainFlashTime;
            _text.color = Color.Lerp(_initialColor, _updateColor, percent);
        }
    }

    protected void ValueChanged(float valueChange)
    {
        // A change of zero counts as a loss.
        if(valueChange > 0)
        {
            _updateColor = _gainCurrencyColor;
        }
        else
        {
            _updateColor = _loseCurrencyColor;
        }
        _updateTimer = _gainFlashTime;
        UpdateText();
    }

    protected void ValueChanged(int valueChange)
    {
        ValueChanged((float)valueChange);
    }
}
