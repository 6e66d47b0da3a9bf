using UnityEngine;

/*
 * Class to sense a vehicle waiting in a lane's slot above the board; all five full ends the game
 */
public class GameOverLane : MonoBehaviour {

	public bool isEmpty;

	private void OnTriggerEnter2D (Collider2D vehicle) {

		if (!vehicle.isTrigger) {
			isEmpty = false;
		}
	}

	private void OnTriggerExit2D (Collider2D vehicle) {

		if (!vehicle.isTrigger) {
			isEmpty = true;
		}
	}
}
