/*
 * Spins the object in local space each frame, using the static ySpeed as its y speed, but only
 * while ySpeed is nonzero.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
    public Vector3 speed;
    public static float ySpeed = 0;

    void Update()
    {
        speed.y = ySpeed;
        if (speed.y != 0)
        {
            transform.Rotate(speed * Time.deltaTime, Space.Self);
        }
    }
}
