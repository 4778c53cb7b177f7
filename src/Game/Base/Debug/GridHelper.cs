/*
 * Edit-mode component with no fields or behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GridHelper : MonoBehaviour
{
	
}
