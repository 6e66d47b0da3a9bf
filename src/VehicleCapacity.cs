using UnityEngine;

/*
 * Class to hold the passengers aboard a vehicle and how many it can take
 */
public class VehicleCapacity : MonoBehaviour {

	public int absoluteCapacity = 1;
	public int maxCapacity;

	public void UpdateCapacity (int passengers) {
		absoluteCapacity = absoluteCapacity + passengers;
	}
}
