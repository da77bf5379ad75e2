using UnityEngine;

public class WaitController : MonoBehaviour
{
    public Transform waiting;

    // Update is called once per frame
    void Update()
    {
        // Swings the spinner around its parent's position, half a turn per second.
        waiting.RotateAround(waiting.parent.position, Vector3.forward, -180 * Time.deltaTime);
    }
}
