/*
 * Gives the Rigidbody2D a random direction and a speed picked uniformly between _minVelocity and
 * _maxVelocity, once at Start.
 */
using UnityEngine;

public class ApplyRandomVelocity : MonoBehaviour {
    public float _minVelocity = 5;
    public float _maxVelocity = 10;

	void Start () {
        
        Vector2 vecNormal = new Vector2(0.5f-Random.value, 0.5f-Random.value);
        vecNormal.Normalize();

        GetComponent<Rigidbody2D>().velocity = vecNormal * (_minVelocity + (_maxVelocity-_minVelocity) * Random.value);
	}
}
