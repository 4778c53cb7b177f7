/*
 * Once at Start, places the object at a random local X and Y, each drawn separately between the
 * min and max, with Z set to zero.
 */
using UnityEngine;

public class RandomLocalPosition : MonoBehaviour {

    public Vector2 _minValue;
    public Vector2 _maxValue;

    // Use this for initialization
    void Start () {
        transform.localPosition = new Vector3(Mathf.Lerp(_minValue.x, _maxValue.x, Random.value), Mathf.Lerp(_minValue.y, _maxValue.y, Random.value), 0f);
    }
	
}
