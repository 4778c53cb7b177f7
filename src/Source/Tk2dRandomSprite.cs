/*
 * On start, sets the sprite id to one picked at random from _validIDs; each entry is equally
 * likely.
 */
using UnityEngine;

public class Tk2dRandomSprite : MonoBehaviour
{
	public int[] _validIDs;

	private void Start()
	{
		base.GetComponent<tk2dBaseSprite>().spriteId = _validIDs[UnityEngine.Random.Range(0, _validIDs.Length)];
	}
}
