/*
 * Spawns vehicles at random free lanes for the menu animation. Awake caches each lane's
 * TrafficLaneAI and fills a list of candidate lane indices, and Start sets the timing. The first
 * Update marks every lane empty and starts one coroutine. While isReady holds, that coroutine
 * keeps picking a random candidate. If the lane is free it spawns there and waits timeInterval/100
 * seconds; if not, it drops the lane from the candidates and retries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
 * Class to handle the vehicle's animation in the main menu
 */
public class AnimationController : MonoBehaviour {

	public GameObject [] lanes;
	public GameObject [] vehicles;
	public bool isReady;
	public float velocity;
	public float timeInterval;
	/// <summary>
	/// Lane indices still worth trying for the next spawn. It shrinks as busy lanes are ruled out
	/// and is refilled after a spawn or when it runs out.
	/// </summary>
	public List<int> listLanes;
	public float startWait;
	private TrafficLaneAI [] trafficLaneAIs;
	private int iVehicleInstance = 1;

	private void Awake (){

		listLanes = new List<int> (lanes.Length);

		for (int i = 0; i < lanes.Length; i++) {
			listLanes.Add (i);
		}

		trafficLaneAIs = new TrafficLaneAI[lanes.Length];

		for (int i = 0; i < lanes.Length; i++) {
			trafficLaneAIs [i] = lanes [i].GetComponent<TrafficLaneAI> ();
		}
	}

	// Use this for initialization
	void Start () {
		isReady = false;
		startWait = 1.0f;

		timeInterval = 100.0f;
	}

	// Update is called once per frame
	void Update () {
		if (!isReady) {

			foreach (GameObject lane in lanes) {
				lane.GetComponent<TrafficLaneAI> ().isEmpty = true;
			}

			StartCoroutine (InstantiateVehicle ());
			isReady = true;
		}
	}

	private IEnumerator InstantiateVehicle () {
		
		yield return new WaitForSeconds (startWait);

		while (isReady) {

			int numLane = Random.Range (0, listLanes.Count);

			//If the lane is empty, create a vehicle
			if (trafficLaneAIs [listLanes [numLane]].isEmpty) {

				trafficLaneAIs [listLanes [numLane]].isEmpty = false;

				// The int overload excludes 11, so indices 0 to 10 are drawn and vehicles needs at
				// least 11 entries.
				int numVehicle = Random.Range (0, 11);

				GameObject vehicle = Instantiate (vehicles [numVehicle], 
					                     lanes [listLanes [numLane]].transform.position, Quaternion.identity);
				
				//Place the vehicle inside the lane
				vehicle.transform.parent = lanes [listLanes [numLane]].transform;

				//Set vehicle's name
				vehicle.name = "#" + iVehicleInstance + "_" + vehicle.name;
				iVehicleInstance = iVehicleInstance + 1;

			} else {

				if (listLanes.Count == 1) {
					listLanes.Clear ();
					for (int j = 0; j < lanes.Length; j++) {
						listLanes.Add (j);
					}
					yield return new WaitForSeconds (0.001f);
					continue;
				}

				listLanes.RemoveAt (numLane);
				yield return new WaitForSeconds (0.001f);

				continue;
			}

			listLanes.Clear ();
			for (int j = 0; j < lanes.Length; j++) {
				listLanes.Add (j);
			}
			//Sets the wait time
			yield return new WaitForSeconds (this.timeInterval / 100.0f);
		}
	}
}
