using UnityEngine;

public class FX_FireworkMissile : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}

	Vector2 lastPos;


	// Update is called once per frame
	void Update()
	{
		Vector2 pos = GameUtil.mainCamera.ScreenToWorldPoint( Input.mousePosition );

		// Points the object along the cursor's movement since the previous frame.
		transform.up = pos - lastPos;

		transform.position = pos;

		lastPos = GameUtil.mainCamera.ScreenToWorldPoint( Input.mousePosition );
	}
}
