using UnityEngine;

public class Rotate : MonoBehaviour {
    Vector3 angle=new Vector3();
	// Use this for initialization
	void Start () {
        angle = this.transform.eulerAngles;
    }
	
	// Update is called once per frame
	void Update () {
        // Spins about Y at 100 degrees per second regardless of frame rate.
        angle.y += Time.deltaTime * 100;
        // The angle is kept in a field and written back whole, because assigning one component of
        // eulerAngles in place does nothing.
        this.transform.eulerAngles = angle;
       
	}
}
