using UnityEngine;

/*
 * Class to mark a lane's spawn slot above the board: it is empty again once its vehicle has left it
 */
public class TrafficLaneAI : MonoBehaviour {

	public bool isEmpty;

	private void OnTriggerExit2D (Collider2D vehicle) {

		if (!vehicle.isTrigger) {
			isEmpty = true;
		}
	}
}
