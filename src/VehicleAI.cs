using UnityEngine;

/*
 * Class to tell whether the vehicle is still moving
 */
public class VehicleAI : MonoBehaviour {

	public bool isUpNRunning;

	// Update is called once per frame
	void Update () {
		isUpNRunning = GetComponent<Rigidbody2D> ().velocity.magnitude > 0;
	}
}
