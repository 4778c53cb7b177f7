using UnityEngine;

public class StartWithRandomFlipAndScale : MonoBehaviour // Start with a random scale (Z is always 1)
{
    public Vector2 _minScale = Vector2.one;
    public Vector2 _maxScale = Vector2.one;
    public bool _useSingleScaleValue = false;
    public bool _randomFlipX = false;
    public bool _randomFlipY = false;

    /// <summary>
    /// Start runs once, so re-enabling keeps the first random scale and flip.
    /// </summary>
    private void Start()
    {
        // Random.value is in [0, 1], so each axis flips with roughly even odds.
        float randomFlipX = _randomFlipX ? (Random.value > 0.5f ? 1.0f : -1.0f) : 1.0f; // Get random X flip value (or just keep it as 1)
        float randomFlipY = _randomFlipY ? (Random.value > 0.5f ? 1.0f : -1.0f) : 1.0f; // Get random Y flip value (or just keep it as 1)

        if(_useSingleScaleValue)
        {
            // Only the x components of the min and max are read in this mode. Their y values are
            // ignored.
            float scaleValue = Mathf.Lerp(_minScale.x, _maxScale.x, Random.value); // Probably want it to grow proportionally, so use 1 value for both
            transform.localScale = new Vector3(scaleValue * randomFlipX, scaleValue * randomFlipY, 1);
        }
        else
        {
            // X and y are drawn separately, so the aspect ratio varies between instances.
            transform.localScale = new Vector3(Mathf.Lerp(_minScale.x, _maxScale.x, Random.value) * randomFlipX, Mathf.Lerp(_minScale.y, _maxScale.y, Random.value) * randomFlipY, 1);
        }
    }
}
