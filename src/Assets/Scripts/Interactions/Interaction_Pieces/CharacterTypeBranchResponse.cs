/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class CharacterTypeBranchResponse : MonoBehaviour
{
	void Start()
	{
		
	}

	void Update()
	{
		
	}
}
