/*
 * Sets listed sprites' sorting order from this object's height each time it is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FX_sortingOrderByYPos : MonoBehaviour {
    public int _startOffset;
    public int _YPosMultThisEqualsOrder;
    public List<SpriteRenderer> _spritesToSetOrder;

    void OnEnable () {
        StartCoroutine(Sort());
    }

    IEnumerator Sort () {
        // Runs at frame end: offset 100, y 2.4 and multiplier 10 give order 124.
        yield return new WaitForEndOfFrame();
        foreach (SpriteRenderer s in _spritesToSetOrder) {
            s.sortingOrder = _startOffset + Mathf.RoundToInt(transform.position.y * _YPosMultThisEqualsOrder);
        }
    }
}
