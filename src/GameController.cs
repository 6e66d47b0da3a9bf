/*
 * Runs a round of the lane game: Awake builds a grid of vehicles, the player drags across same-tag
 * vehicles to merge them, and a coroutine keeps spawning new vehicles into free lanes at an
 * interval that shrinks with each level. Update holds play behind the manual and difficulty
 * panels, waits for the grid to settle before offering a start, and handles the press, drag and
 * release of a selection. Trigger callbacks count vehicles crossing this object to drive the
 * occupancy rate and level. CheckGameOver, polled by the spawner, ends the round, applies the
 * bonus, stores the highscore and shows ads.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;
using UnityEngine.UI;
using System.Collections.Generic;

/*
 * Class to control all parts of the game play:
 * - Vehicle's handling
 * - Lane's handling
 * - Obstacles handling
 * - Level and Score
 * - Animations
 */ 
public class GameController : MonoBehaviour {

	public ObscuredBool cheaterDetected = false;
	public Vector2 nullVelocity = new Vector2 (0.0f, 0.0f);
	public GameObject boundary;
	public GameObject [] lanes;
	public GameObject [] vehicles;
	public float velocity;
	public bool isPaused;
	public bool isReady;
	public float timeInterval;
	public GameObject PausePanel;
	public GameObject boundaryBlockade;
	public int sumVehicles;
	public int numVehicles;
	/// <summary>
	/// Snapshot of numVehicles taken while not ready; CheckGameOver only ends the round when the
	/// live count matches it again.
	/// </summary>
	public int tmpNumVehicles;
	public GameObject gameOverPanel;
	/// <summary>
	/// Candidate lane indices for the next spawn, narrowed as busy lanes are found and refilled
	/// after each spawn.
	/// </summary>
	public List<int> listLanes;
	/// <summary>
	/// One list of vehicles per lane, in the same order as lanes. InitGridLaneVehicle fills it, the
	/// spawner extends it, and merges prune it.
	/// </summary>
	public List<List<GameObject>> gridLanesVehicles;
	//Objects that increase difficulty
	public Text velocityIncrease;
	public Text timeInervalDecrease;
	//Objects that manipulate level
	private Vector2 posRaycast;
	private RaycastHit2D hitVehicle;
	VehicleCapacity nextVC;
	VehicleCapacity updateCapacity;
	/// <summary>
	/// Tag of the first vehicle pressed; later vehicles in the same drag must share it.
	/// </summary>
	private string checkVehicleByColor;
	/// <summary>
	/// Names already selected in this drag; the unique "#n_" prefixes make this a per-vehicle
	/// duplicate check.
	/// </summary>
	private List<string> listVehicleByName;
	public List<RaycastHit2D> listVehicles;
	GameObject [] highlighters;
	public GameObject highlightVehicle;
	public int countPassengers;
	public int countVehicles;
	public float vehicleOccupancyRate;
	public int countVehicleDestroy;
	public Text vehicleDestroy;
	int countVehiclesScore;
	public Text scoreText;
	public Text vorText;
	public Text levelUpText;
	public Text levelUp;
	public Text levelUpAnim;
	public GameOverLane[] gameOverLane;
	public AudioSource bgMusic;
	public AudioSource levelUpSound;
	public ObscuredInt highscore;
	public int levelNumber;
	public int remainder;
	public RectTransform pointsCanvas;
	public GameObject pointsText;
	public GameObject animMultiplierTxt;
	public bool goPlay;
	public GameObject readyAnim;
	public GameObject goAnim;
	public GameObject [] voices;
	public GameObject hurryUpAnim;
	public GameObject HUDPanel;
	public GameObject Replay;
	public float startWait;
	private TrafficLaneAI [] trafficLaneAIs;
	public GameObject bonusAnim;
	public GameObject newHighscoreAnim;
	public AudioSource bestScore;
	/// <summary>
	/// Shared counter that gives grid and spawned vehicles distinct name prefixes.
	/// </summary>
	private int iVehicleInstance = 1;
	/// <summary>
	/// A row is picked by level (levelNumber / 10, capped at 5), and its six ascending thresholds
	/// split the highFive streak into bands, one per voice prefab.
	/// </summary>
	private int [,] valuesVoiceText;
	/// <summary>
	/// Number of consecutive releases that chained five vehicles.
	/// </summary>
	private int highFive;
	/// <summary>
	/// Copy of the Manual preference; while true, the HUD and ready animation are not shown when a
	/// round can start.
	/// </summary>
	private bool isActive;
	public GameObject manual;
	public GameObject [] tips;
	public GameObject difficulty;
	private int targetFrameRate = 60;
	/// <summary>
	/// Multiplier read after scoring; AnimMultiplier shows it when invoked.
	/// </summary>
	int tmpMultiplier;
	public AudioSource music;
	public Toggle isOn;

	private void Awake () {
		isReady = false;
		checkVehicleByColor = string.Empty;
		listVehicleByName = new List<string> ();
		listVehicles = new List<RaycastHit2D> ();
		countPassengers = 0;
		countVehicles = 0;
		countVehicleDestroy = 0;
		levelNumber = 0;
		timeInterval = 100.0f;
		gridLanesVehicles = new List<List<GameObject>> ();
      
		// Builds the starting grid before play, so gridLanesVehicles has one list per lane for the
		// spawner and Update to use.
		InitGridLaneVehicle();

		listLanes = new List<int> ( lanes.Length);

		for (int i = 0; i < lanes.Length; i++) {
			listLanes.Add (i);
		}

		trafficLaneAIs = new TrafficLaneAI[lanes.Length];

		for (int i = 0; i < lanes.Length; i++) {
			trafficLaneAIs [i] = lanes [i].GetComponent<TrafficLaneAI> ();
		}

		goPlay = true;

		numVehicles = 0;

		/*This if is through the first game loaded, and saved the score save 
		 * in preference, if the save game is not fine, this score will 
		 * guarantee that the game does not break
		 */
		if (ObscuredPrefs.HasKey ("Score")) {
			highscore = ObscuredPrefs.GetInt ("Score", 0);
		} else {
			highscore = 0;
		}

		//xlevel
		valuesVoiceText = new int[,] { { 1, 3, 5, 7, 9, 12 }, { 1, 2, 4, 6, 8, 10 }, { 1, 2, 3, 5, 7, 9 }, 
			{ 1, 2, 3, 4, 6, 8 }, { 1, 2, 3, 4, 5, 7 }, { 1, 2, 3, 4, 5, 6 } };

		highFive = 0;

		//Check Preference about Manual
		if (ObscuredPrefs.HasKey ("Manual")) {
			isActive = ObscuredPrefs.GetBool ("Manual");

		} else {
			// On first run the key is missing, so the manual is switched on and shown below, and
			// isActive keeps its default false.
			ObscuredPrefs.SetBool ("Manual", true);
		}

		if (ObscuredPrefs.GetBool ("Manual")) {
			manual.SetActive (true);
			tips [0].SetActive (true);
		} else {
			difficulty.SetActive (true);
		}

		if (ObscuredPrefs.HasKey ("Music")) {
			// The stored flag is the mute state, so the toggle is set to its opposite.
			music.mute = ObscuredPrefs.GetBool ("Music");
			isOn.isOn = !ObscuredPrefs.GetBool ("Music");
		}
	}

	// Use this for initialization
	void Start () {

		//Check for Cheaters
		ObscuredCheatingDetector.StartDetection (OnCheatDetect);
		// All four detection sources, including altered preferences, report to the same handler,
		// which only raises cheaterDetected.
		ObscuredPrefs.onAlterationDetected = OnCheatDetect;
		SpeedHackDetector.StartDetection (OnCheatDetect);
		InjectionDetector.StartDetection (OnCheatDetect);
	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (Application.platform == RuntimePlatform.Android) {
				// On Android the back key sends the app to the background through the current
				// activity instead of quitting.
				using (AndroidJavaClass objPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer"))
				using (AndroidJavaObject objActivity = objPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
					objActivity.Call<bool> ("moveTaskToBack", true);
				}
			} else {
				Application.Quit ();
			}
		}

		//Check to see if the manual exist
		if (ObscuredPrefs.GetBool ("Manual")) {
			// Nothing below runs while the manual preference is on; CloseManual turns it off.
			return;
		}

		if (difficulty.activeInHierarchy) {
			// The difficulty panel also holds the game while it is shown.
			return;
		}

		//Check Preference about Manual
		if (ObscuredPrefs.HasKey ("Manual")) {
			isActive = ObscuredPrefs.GetBool ("Manual");

		}

		//Raises the target frame rate
		if (targetFrameRate != Application.targetFrameRate) {
			// Assigned only when it differs from 60, so the setting is not rewritten every frame.
			Application.targetFrameRate = targetFrameRate;
		}

		//Inspect if game must stop
		if (!isReady) {
			// Before a round starts, and after game over, the start prompt waits until no grid
			// vehicle reports isUpNRunning. The early return skips input for that frame.
			Replay.SetActive (true);
			foreach (List<GameObject> list in gridLanesVehicles) {
				foreach (GameObject vehicle in list) {
					if (vehicle.GetComponent<VehicleAI> ().isUpNRunning) {
						return;
					}
				}			
			}

			foreach (var lane in gameOverLane) {
				// Clears the game-over sensors so CheckGameOver cannot fire on leftover state when
				// the next round starts.
				lane.isEmpty = true;
			}

			if (!isActive) {
				HUDPanel.SetActive (true);
				readyAnim.SetActive (true);
			}

		}

		if (Input.GetMouseButtonDown (0)) {
			posRaycast = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
			// A zero direction makes the raycast a point test under the cursor.
			hitVehicle = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (posRaycast), Vector2.zero);
			if (hitVehicle) {
				// The press starts a new selection keyed on the tag of the vehicle hit.
				checkVehicleByColor = hitVehicle.transform.tag;
				listVehicleByName.Add (hitVehicle.transform.name);
				listVehicles.Add (hitVehicle);
				GameObject highlight = Instantiate (highlightVehicle, hitVehicle.transform.position, 
					                       Quaternion.identity);
				highlight.transform.parent = hitVehicle.transform;
			}

		}

		// The count check runs before the add, so dragging stops adding once five vehicles are
		// held.
		if (Input.GetMouseButton (0) && listVehicles.Count < 5) {
			posRaycast = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
			hitVehicle = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (posRaycast), Vector2.zero);
			if (hitVehicle) {
				// Only vehicles with the starting tag and not yet selected are added.
				if (checkVehicleByColor == hitVehicle.transform.tag && listVehicleByName.IndexOf (hitVehicle.transform.name) == -1) {
					listVehicleByName.Add (hitVehicle.transform.name);
					listVehicles.Add (hitVehicle);
					GameObject highlight = Instantiate (highlightVehicle, hitVehicle.transform.position, 
						                       Quaternion.identity);
					highlight.transform.parent = hitVehicle.transform;
				}
			}

		}

		if (Input.GetMouseButtonUp (0)) {
			// A single vehicle is not a chain; releasing it only clears the highlights below.
			if (listVehicles.Count > 1) {

				readyAnim.SetActive (false);

				if (goPlay) {
					goAnim.SetActive (true);
					Destroy (goAnim, 2.0f);
					goPlay = false;
				}

				// The first valid chain starts the round: every lane is marked free and the
				// spawner is started.
				if (!isReady) {

					foreach (GameObject lane in lanes) {
						lane.GetComponent<TrafficLaneAI> ().isEmpty = true;
					}
					isReady = true;
					StartCoroutine (InstantiateVehicle ());
				}

				int countVehiclesPoints = 0;
				float totalCapacity = 0;

				nextVC = listVehicles [0].transform.GetComponent<VehicleCapacity> ();
				totalCapacity = nextVC.absoluteCapacity;

				countVehiclesScore = 1;

				// Walks the chain pairwise. The running total includes the next vehicle, and
				// vehicle i merges into vehicle i+1 when that total fits the next vehicle's
				// maxCapacity. For capacities 1, 1, 2 with maxCapacity 4, vehicles 0 and 1 are
				// destroyed and the last vehicle receives the 2. That leaves countVehiclesPoints
				// at 2 and countVehiclesScore at 3.
				for (int i = 0; i < (listVehicles.Count - 1); i++) {

					nextVC = listVehicles [i + 1].transform.GetComponent<VehicleCapacity> ();
					totalCapacity = totalCapacity + nextVC.absoluteCapacity;

				
					if (totalCapacity <= nextVC.maxCapacity) {
						//Destroy the vehicles
						hitVehicle = listVehicles [i];
						countVehiclesPoints = countVehiclesPoints + hitVehicle.transform.GetComponent<VehicleCapacity> ().absoluteCapacity;
						Destroy (hitVehicle.transform.gameObject);

						foreach (List<GameObject> list in gridLanesVehicles) {
							list.Remove (hitVehicle.transform.gameObject);
							// Destroy takes effect at frame end, so the reference is removed from
							// every lane list explicitly. The null sweep drops entries already
							// destroyed.
							list.RemoveAll (item => item == null);
						}

						countVehiclesScore = countVehiclesScore + 1;
						countVehicleDestroy = countVehicleDestroy + 1;
						vehicleDestroy.text = "" + countVehicleDestroy;
						updateCapacity = nextVC;
						// Each merge removes one vehicle from the occupancy count, raising
						// passengers per vehicle.
						countVehicles = countVehicles - 1;
						vorText.text = "" + countPassengers + " : " + countVehicles;
						vehicleOccupancyRate = ((float)countPassengers / countVehicles);
					}
				}

				// A full chain of five extends the streak; any other release reports the streak
				// with a voice and resets it.
				if (countVehiclesScore == 5) {
					highFive++;
				} else {
					// Every ten levels moves to the next row; level 23, for example, uses row 2.
					int level = levelNumber / 10;
					if (level > 5) {
						level = 5;
					}
					// The bands are half-open. With row 0 {1,3,5,7,9,12}, a streak of 4 falls in
					// [3,5) and plays voices[1], and a streak of 0 plays nothing.
					if (valuesVoiceText [level, 0] <= highFive && highFive < valuesVoiceText [level, 1]) {
						GameObject voice = Instantiate (voices [0], readyAnim.transform.position, 
							                   Quaternion.identity);
						voice.transform.SetParent (pointsCanvas.transform);
						Destroy (voice, 2.0f);
					}
					if (valuesVoiceText [level, 1] <= highFive && highFive < valuesVoiceText [level, 2]) {
						GameObject voice = Instantiate (voices [1], readyAnim.transform.position, 
							                   Quaternion.identity);
						voice.transform.SetParent (pointsCanvas.transform);
						Destroy (voice, 2.0f);
					}
					if (valuesVoiceText [level, 2] <= highFive && highFive < valuesVoiceText [level, 3]) {
						GameObject voice = Instantiate (voices [2], readyAnim.transform.position, 
							                   Quaternion.identity);
						voice.transform.SetParent (pointsCanvas.transform);
						Destroy (voice, 2.0f);
					}
					if (valuesVoiceText [level, 3] <= highFive && highFive < valuesVoiceText [level, 4]) {
						GameObject voice = Instantiate (voices [3], readyAnim.transform.position, 
							                   Quaternion.identity);
						voice.transform.SetParent (pointsCanvas.transform);
						Destroy (voice, 2.0f);
					}
					if (valuesVoiceText [level, 4] <= highFive && highFive < valuesVoiceText [level, 5]) {
						GameObject voice = Instantiate (voices [4], readyAnim.transform.position, 
							                   Quaternion.identity);
						voice.transform.SetParent (pointsCanvas.transform);
						Destroy (voice, 2.0f);
					}
					if (valuesVoiceText [level, 5] <= highFive) {
						GameObject voice = Instantiate (voices [5], readyAnim.transform.position, 
							                   Quaternion.identity);
						voice.transform.SetParent (pointsCanvas.transform);
						Destroy (voice, 2.0f);
					}
					highFive = 0;
				}

				// A nonzero total means at least one merge happened this release, so
				// updateCapacity points at the vehicle that absorbed it.
				if (countVehiclesPoints != 0) {

					AnimPoints (ScoreManager.AddScore (countVehiclesScore));
					tmpMultiplier = ScoreManager.GetMultiplier ();
					// Chains of three to five show the multiplier 0.3 s later, after the points
					// text appears.
					if (countVehiclesScore == 5 && tmpMultiplier > 1) {
						Invoke ("AnimMultiplier", 0.3f);
					}
					if (countVehiclesScore == 4 && tmpMultiplier > 1) {
						Invoke ("AnimMultiplier", 0.3f);
					}
					if (countVehiclesScore == 3 && tmpMultiplier > 1) {
						Invoke ("AnimMultiplier", 0.3f);
					}

					scoreText.text = "" + ScoreManager.score;
					updateCapacity.UpdateCapacity (countVehiclesPoints);
				}


			}

			//Find objects that have the Highlighter tag and destroy them
			highlighters = GameObject.FindGameObjectsWithTag ("Highlighter");

			//Destroying these objects 
			foreach (GameObject highlighter in highlighters) {
				Destroy (highlighter);
			}

			// Every release, valid or not, drops the selection so the next press starts fresh.
			listVehicles.RemoveRange (0, listVehicles.Count);
			listVehicleByName.RemoveRange (0, listVehicleByName.Count);

		}

	}

	/// <summary>
	/// Builds 11 vehicles per lane in columns. x starts at -1.3 and steps 0.65 per lane; y starts
	/// at -4.0 and steps 1.2, so the top row sits at 8.0. These vehicles are not parented to their
	/// lane.
	/// </summary>
	private void InitGridLaneVehicle () {
		
		float x = -1.3f;

		for (int i = 0; i < lanes.Length; i++) {

			float y = -4.0f;
			List<GameObject> list = new List<GameObject> ();

			for (int j = 0; j < 11; j++) {

				int numVehicle = Random.Range (0, 11);
				GameObject vehicle = Instantiate (vehicles [numVehicle], 
					                     new Vector3 (x, y, 0), Quaternion.identity);
				vehicle.name = "#" + iVehicleInstance + "_" + vehicle.name;
				list.Add (vehicle);

				iVehicleInstance = iVehicleInstance + 1;
				y = y + 1.2f;
			}
			gridLanesVehicles.Add (list);
			x = x + 0.65f;
		}
	}

	private void CreateVehicle (GameObject lane) {

		int numVehicle = Random.Range (0, 11);
		GameObject vehicle = Instantiate (vehicles [numVehicle], lane.transform.position, Quaternion.identity);
		vehicle.transform.parent = lane.transform;
		vehicle.name = "#" + iVehicleInstance + "_" + vehicle.name;
		iVehicleInstance = iVehicleInstance + 1;
	}

	/// <summary>
	/// Same lane-picking loop as the menu spawner, with two differences. Each pass first polls
	/// CheckGameOver, which can clear isReady and end the loop, and each spawned vehicle is
	/// appended to its lane's grid list.
	/// </summary>
	private IEnumerator InstantiateVehicle () {

		yield return new WaitForSeconds (startWait);

		while (isReady) {
			CheckGameOver ();

			int numLane = Random.Range (0, listLanes.Count);

			//If the lane is empty, create a vehicle
			if (trafficLaneAIs [listLanes [numLane]].isEmpty) {

				trafficLaneAIs [listLanes [numLane]].isEmpty = false;

				int numVehicle = Random.Range (0, 11);

				GameObject vehicle = Instantiate (vehicles [numVehicle], 
					                     lanes [listLanes [numLane]].transform.position, Quaternion.identity);

				//Place the vehicle inside the lane
				vehicle.transform.parent = lanes [listLanes [numLane]].transform;

				//Set vehicle's name
				vehicle.name = "#" + iVehicleInstance + "_" + vehicle.name;
				gridLanesVehicles [listLanes [numLane]].Add (vehicle);
				iVehicleInstance = iVehicleInstance + 1;

			} else {

				// When the last candidate is also busy, all lanes are put back and the search
				// restarts after a short pause, so the loop never blocks the frame.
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
			// timeInterval starts at 100, so the first wait is 1 s; each level shortens it by 0.02
			// s.
			yield return new WaitForSeconds (this.timeInterval / 100.0f);
		}
	}

	//Produce the animation of the points earned at the moment
	public void AnimPoints (float floatingPoints) {

		// The text is anchored at the viewport point of the receiving vehicle and placed at its
		// screen point, so it appears over that vehicle; it is removed after one second.
		GameObject points = Instantiate (pointsText);
		RectTransform pointsTransform = points.GetComponent<RectTransform> ();
		points.transform.SetParent (pointsCanvas.transform);
		Vector2 viewportPos = Camera.main.WorldToViewportPoint (updateCapacity.transform.position);
		pointsTransform.anchorMax = viewportPos;
		pointsTransform.anchorMin = viewportPos;
		Vector2 screenPosition = Camera.main.WorldToScreenPoint (updateCapacity.transform.position);
		points.transform.position = screenPosition;
		points.transform.localScale = new Vector3 (1, 1, 1);
		points.GetComponent<Text> ().text = "+" + floatingPoints;
		Destroy (points, 1.0f);

	}

	/// <summary>
	/// Same placement as AnimPoints, but shows tmpMultiplier. Because it runs through Invoke, it
	/// uses whatever updateCapacity and tmpMultiplier hold 0.3 s after scoring.
	/// </summary>
	public void AnimMultiplier () {

		GameObject points = Instantiate (animMultiplierTxt);
		RectTransform pointsTransform = points.GetComponent<RectTransform> ();
		points.transform.SetParent (pointsCanvas.transform);
		Vector2 viewportPos = Camera.main.WorldToViewportPoint (updateCapacity.transform.position);
		pointsTransform.anchorMax = viewportPos;
		pointsTransform.anchorMin = viewportPos;
		Vector2 screenPosition = Camera.main.WorldToScreenPoint (updateCapacity.transform.position);
		points.transform.position = screenPosition;
		points.transform.localScale = new Vector3 (1, 1, 1);
		points.GetComponent<Text> ().text = "x" + tmpMultiplier;
		Destroy (points, 1.0f);

	}

	/// <summary>
	/// Counts each non-trigger collider entering this object's trigger as a new passenger and
	/// vehicle; numVehicles tracks how many are inside right now.
	/// </summary>
	private void OnTriggerEnter2D (Collider2D vehicle) {
		
		if (!vehicle.isTrigger) {

			numVehicles++;
			if (!isReady) {
				// Before the round, the count of vehicles resting inside becomes the baseline
				// CheckGameOver compares against.
				tmpNumVehicles = numVehicles;
			}
			countPassengers = countPassengers + 1;
			countVehicles = countVehicles + 1;
			vehicleOccupancyRate = 
				((float)countPassengers / countVehicles);
			// Shows the rate rounded to two decimals; 12 passengers over 10 vehicles shows 1.2.
			vorText.text = "" + Mathf.Round (vehicleOccupancyRate * 100) / 100;
			UpdateLevel ();
		}
	}

	/// <summary>
	/// Only numVehicles drops on exit; the passenger and vehicle totals are left alone, and the
	/// label switches to the passengers : vehicles form.
	/// </summary>
	private void OnTriggerExit2D (Collider2D vehicle) {
		
		if (!vehicle.isTrigger) {
			numVehicles--;
			vorText.text = "" + countPassengers + " : " + countVehicles;
			vehicleOccupancyRate = 
				((float)countPassengers / countVehicles);
		}
	}

	/// <summary>
	/// Levels up on every tenth passenger while a round runs: the shared level and labels update
	/// and the music speeds up slightly. The spawn interval drops by 2 (100, 98, … down to 0, since
	/// 2 still passes the &gt; 1 check).
	/// </summary>
	private void UpdateLevel () {

		if (isReady) {
			remainder = countPassengers % 10;

			if (remainder == 0) {
				levelUpSound.Play ();
				levelNumber = levelNumber + 1;
				levelUp.text = "" + levelNumber;
				levelUpText.text = "" + levelNumber;
				levelUpAnim.text = "" + levelNumber;
				levelUpAnim.GetComponent<Animator> ().SetTrigger ("LevelUp");
				ScoreManager.level = levelNumber;
				if (timeInterval > 1) {
					timeInterval = timeInterval - 2;
					timeInervalDecrease.text = "" + (this.timeInterval / 100.0f);
				}
				bgMusic.pitch = bgMusic.pitch + 0.02f;
			}
		}
	}

	public void BonusPoints () {
		bonusAnim.SetActive (true);
	}

	public void UpdateScore () {
		scoreText.text = "" + ScoreManager.score;
		bestScore.Play (); 
	}

	public void ActivateNewHighscoreAnim () {
		newHighscoreAnim.SetActive (true);
	}


	/// <summary>
	/// Polled by the spawner before each spawn. The round ends only when all five game-over sensors
	/// report occupied and the number of vehicles inside matches the pre-round baseline.
	/// </summary>
	public void CheckGameOver () {

		if (!gameOverLane [0].isEmpty && !gameOverLane [1].isEmpty && !gameOverLane [2].isEmpty && !gameOverLane [3].isEmpty && !gameOverLane [4].isEmpty) {

			if (numVehicles == tmpNumVehicles) {

				float score = 0.0f;
				float time = 1.25f;

				isReady = false;
				gameOverPanel.SetActive (true);
				HUDPanel.SetActive (false);

				// Bonus factor from occupancy, rounded to hundredths. A rate of 1.5 gives 0.125,
				// which Mathf.Round brings to 0.12 because it rounds halves to even, so the score
				// is multiplied by 1.12.
				score = Mathf.Round (((vehicleOccupancyRate - 1.0f) / 4.0f) * 100) / 100;
				if (score >= 0.10f) {

					bonusAnim.GetComponent<Text> ().text = "x" + score;
					Invoke ("BonusPoints", 1.0f);
					ScoreManager.score = (Mathf.Round (ScoreManager.score * (score + 1.0f)));
					Invoke ("UpdateScore", 2.0f);
					// Pushes the highscore animation past the bonus and score update, which fire
					// at 1 s and 2 s.
					time = time + 1.0f;
				}

				//This if is through the first game loaded, and saved the score save 
				//in preference, if the save game is not fine, this score will 
				//guarantee that the game does not break

				if (ObscuredPrefs.HasKey ("Score")) {
					// Re-reads the stored highscore so the comparison uses the saved value.
					highscore = ObscuredPrefs.GetInt ("Score", 0);
				} 

				//Saving the new highscore
				if ((int)highscore < ScoreManager.score) {
					highscore = (int)ScoreManager.score;
					ObscuredPrefs.SetInt ("Score", highscore);
					ObscuredPrefs.Save ();
					Invoke ("ActivateNewHighscoreAnim", time);
				}

				/*Show the banner when the game ended, and the interstitial
				* when it is ready.
				*/
				AdManager.Instance.ShowBanner ();
				AdManager.Instance.InterstitialTime ();
				// The interstitial is shown only when AdManager reports it ready.
				if (AdManager.Instance.interstitialReady) {
					StartCoroutine (AdManager.Instance.ShowInterstitialNow ());
				}		
			}
		}

	}

	public void StopGame () {
		Application.Quit ();
	}

	//Activates the anti cheat handling
	private void OnCheatDetect () {
		cheaterDetected = true; 
	            
	}

	/// <summary>
	/// Steps the manual forward from tip num-1 to tip num; num must be at least 1 and below
	/// tips.Length.
	/// </summary>
	public void SetTipTrue (int num) {
		tips [num - 1].SetActive (false);
		tips [num].SetActive (true);
	}

	/// <summary>
	/// The reverse step, from tip num back to num-1.
	/// </summary>
	public void SetTipFalse (int num) {
		tips [num].SetActive (false);
		tips [num - 1].SetActive (true);
	}

	//Closes the manual for good and shows the difficulty panel
	public void CloseManual () {
		// Turning the preference off lifts the first early return in Update; the difficulty panel
		// opened here still holds play until it is hidden.
		ObscuredPrefs.SetBool ("Manual", false);
		manual.SetActive (false);
		difficulty.SetActive (true);
	}

	//The music toggle's handler: the toggle shows music on, the stored flag is the mute state
	public void SetMusic () {
		music.mute = !isOn.isOn;
		ObscuredPrefs.SetBool ("Music", music.mute);
	}
}
