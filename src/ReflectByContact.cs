using UnityEngine;

public class ReflectByContact : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D collision2D)
    {
        if (collision2D.gameObject.tag == "Obstacle")
        {
            var rb = GetComponent<Rigidbody2D>();

            // Calculate the angle in degrees between up and the velocity vector
            float angle = Vector2.Angle(Vector2.up, rb.velocity);

            // Determine the direction of rotation (clockwise is negative, counter-clockwise is positive)
            Vector3 cross = Vector3.Cross(Vector3.up, rb.velocity);
            // cross.z equals -velocity.x, so it is negative when moving right. A velocity of (1,
            // 0) gives 90, which is stored as 270.
            if (cross.z < 0)
            {
                angle = 360 - angle;
            }
            // Turns the body so its up axis follows the velocity, as a counter-clockwise angle
            // from 0 to 360.
            rb.rotation = angle;
        }
    }

}
