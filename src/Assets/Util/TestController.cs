/*
 * Moves a 2D rigidbody directly from arrow-key input, easing the movement direction toward the
 * input.
 */
using UnityEngine;

public class TestController : MonoBehaviour
{
    public Rigidbody2D rigidbody;
    public float speed = 5;
    public float accel = 1;

    private Vector2 currentDirection = Vector2.zero;

    private void Update()
    {
        Vector2 inputDir = Vector2.zero;

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            inputDir.x -= 1;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            inputDir.x += 1;
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            inputDir.y += 1;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            inputDir.y -= 1;
        }

        // Normalizing keeps diagonals at length 1, and opposite keys cancel to zero. At accel 1,
        // going from standing still to full speed takes one second.
        inputDir.Normalize();

        currentDirection = Vector2.MoveTowards(currentDirection, inputDir, accel * Time.deltaTime);

        rigidbody.position += currentDirection * Time.deltaTime * speed;
    }
}
