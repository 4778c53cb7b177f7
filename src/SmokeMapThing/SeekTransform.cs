/*
 * Each physics step moves x and y the fraction seekSpeed toward the target, keeping z; e.g. 0.1
 * turns a gap of 10 into 9.
 */
using UnityEngine;

public class SeekTransform : MonoBehaviour
{
    public Transform targetToSeek;
    public float seekSpeed;


	// Use this for initialization
	void Start () {
		
	}

    void FixedUpdate()
    {
        if (targetToSeek != null)
            transform.position  = new Vector3(Mathf.Lerp(transform.position.x, targetToSeek.position.x, seekSpeed), Mathf.Lerp(transform.position.y, targetToSeek.position.y, seekSpeed), transform.position.z);
    }
}
