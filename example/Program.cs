// The start: does the engine's part for the game. It builds the game or the main-menu scene in code, runs
// frames, turns typed commands into touches, key presses and button clicks, and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Example {

	/// <summary>
	/// Only one of game and menu is set after Build, depending on the scene chosen; the other stays
	/// null. Screen reads both, and click reads game.
	/// </summary>
	public static GameController game;
	public static AnimationController menu;
	static GameObject canvas;
	/// <summary>
	/// These count how many entries of the Android log and of the ad list Screen has already
	/// printed, so that each entry is printed only once.
	/// </summary>
	static int logShown, adsShown;

	static void Main (string [] args) {
		if (args.Length == 0 || (args [0] != "game" && args [0] != "menu")) {
			Console.WriteLine ("usage: game|menu [seed], then commands on standard input");
			return;
		}
		// Without a seed, the tick count is used, so the board differs from run to run. A seed
		// that is not a number makes int.Parse throw.
		Build (args [0], args.Length > 1 ? int.Parse (args [1]) : Environment.TickCount);
		Console.Write (Screen ());
		string line;
		// Reading stops at end of input or once the game has quit. Blank lines run no frame and
		// print nothing.
		while (!Application.hasQuit && (line = Console.ReadLine ()) != null) {
			if (line.Trim () != "") {
				Console.WriteLine ("> " + line);
				Command (line);
				Console.Write (Screen ());
			}
		}
	}

	/// <summary>
	/// Lane centres lie 0.65 apart, from -1.3 for lane 0 to 1.3 for lane 4. Vehicles are 0.6 wide,
	/// so vehicles in neighbouring lanes never overlap on x, and each lane stacks on its own.
	/// </summary>
	public static float Lane (int i) {
		return -1.3f + 0.65f * i;
	}

	/// <summary>
	/// Rows lie one vehicle height, 1.2, apart. Row 0 at -4.0 is where a vehicle rests on the floor
	/// top at -4.6, row 10 is at 8.0, and row 11 at 9.2 is the height of the lane slots.
	/// </summary>
	public static float Row (int j) {
		return -4.0f + 1.2f * j;
	}

	/// <summary>
	/// The BoxCollider2D is always added after the listed types. Trigger boxes only sense contacts;
	/// solid ones also carry falling bodies.
	/// </summary>
	static GameObject Box (string name, float x, float y, float w, float h, bool trigger, params Type [] types) {
		GameObject o = new GameObject (name, types.Append (typeof (BoxCollider2D)).ToArray ());
		o.transform.position = new Vector3 (x, y, 0);
		o.GetComponent<BoxCollider2D> ().size = new Vector2 (w, h);
		o.GetComponent<BoxCollider2D> ().isTrigger = trigger;
		return o;
	}

	/// <summary>
	/// Without a parent, the object hangs under the canvas. A Text is added only when text is
	/// given, and an inactive object hides all its children.
	/// </summary>
	static GameObject UI (string name, bool active, string text = null, GameObject parent = null) {
		GameObject o = new GameObject (name, text == null ? new [] { typeof (RectTransform) } : new [] { typeof (RectTransform), typeof (Text) });
		o.transform.parent = (parent ?? canvas).transform;
		o.SetActive (active);
		if (text != null) {
			o.GetComponent<Text> ().text = text;
		}
		return o;
	}

	static T Make<T> (string name) where T : Component {
		return new GameObject (name, typeof (T)).GetComponent<T> ();
	}

	// Builds the scene as a scene load would, then runs its first frame (Awake, Start, Update).
	public static void Build (string scene, int seed) {
		// Engine state and the game's statics are reset first, since repeated builds in one
		// process, as in the tests, would otherwise keep the objects, score, level, ads and share
		// instance from the last build.
		Engine.Reset ();
		// The same seed gives the same random sequence, so a run can be repeated.
		UnityEngine.Random.InitState (seed);
		ScoreManager.score = 0;
		ScoreManager.level = 0;
		AdManager.Instance = new AdManager ();
		NativeShare.instance = null;
		game = null;
		menu = null;
		logShown = adsShown = 0;
		Camera.main = Make<Camera> ("Main Camera");
		Camera.main.transform.position = new Vector3 (0, 2.6f, -10);
		// A size of 7.5 makes the view 15 units high and, at 540 by 1080 pixels, 7.5 units wide.
		// Centred at y 2.6, it shows y from -4.9 to 10.1, which covers row 0 to row 11.
		Camera.main.orthographicSize = 7.5f;
		Camera.main.pixelWidth = 540;
		Camera.main.pixelHeight = 1080;
		canvas = new GameObject ("Canvas", typeof (RectTransform));
		GameObject [] vehicles = new GameObject [11];
		// These are eleven inactive vehicles, cycling through four tags with room for 2 to 6
		// passengers; vehicle 7, for example, is Yellow with room for 4. Being inactive, they run
		// no frames and take no part in physics or the screen.
		for (int i = 0; i < 11; i++) {
			vehicles [i] = Box ("Vehicle" + i, 0, 0, 0.6f, 1.2f, false, typeof (Rigidbody2D), typeof (VehicleAI), typeof (VehicleCapacity));
			vehicles [i].tag = new [] { "Red", "Blue", "Green", "Yellow" } [i % 4];
			vehicles [i].GetComponent<VehicleCapacity> ().maxCapacity = 2 + i % 5;
			vehicles [i].SetActive (false);
		}
		GameObject [] lanes = new GameObject [5];
		for (int i = 0; i < 5; i++) {
			lanes [i] = Box ("Lane" + i, Lane (i), 9.2f, 0.5f, 1.0f, true, typeof (TrafficLaneAI));
		}
		if (scene == "menu") {
			menu = new GameObject ("AnimationController", typeof (AnimationController)).GetComponent<AnimationController> ();
			menu.lanes = lanes;
			menu.vehicles = vehicles;
			new GameObject ("NativeShare", typeof (NativeShare));
		} else {
			Box ("Floor", 0, -5.1f, 10.0f, 1.0f, false);
			// The game's trigger spans y -4.5 to 8.5, so vehicles on rows 0 to 10 overlap it and
			// one waiting at row 11 does not: for row 11 the centres are 7.2 apart against a reach
			// of 7.1.
			game = Box ("GameController", 0, 2.0f, 10.0f, 13.0f, true, typeof (GameController)).GetComponent<GameController> ();
			game.lanes = lanes;
			game.vehicles = vehicles;
			// There is one GameOverLane sensor per lane, placed where that lane's TrafficLaneAI
			// slot is.
			game.gameOverLane = Enumerable.Range (0, 5).Select (i => Box ("Sensor" + i, Lane (i), 9.2f, 0.5f, 1.0f, true, typeof (GameOverLane)).GetComponent<GameOverLane> ()).ToArray ();
			game.highlightVehicle = new GameObject ("Highlight");
			game.highlightVehicle.tag = "Highlighter";
			game.highlightVehicle.SetActive (false);
			game.startWait = 1.0f;
			game.bgMusic = game.music = Make<AudioSource> ("BackgroundMusic");
			game.levelUpSound = Make<AudioSource> ("LevelUpSound");
			game.bestScore = Make<AudioSource> ("BestScoreSound");
			game.pointsCanvas = canvas.GetComponent<RectTransform> ();
			// The HUD starts hidden, and its texts with it, even though each text is active
			// itself.
			game.HUDPanel = UI ("HUD", false);
			game.scoreText = UI ("Score", true, "0", game.HUDPanel).GetComponent<Text> ();
			game.vorText = UI ("Occupancy", true, "0", game.HUDPanel).GetComponent<Text> ();
			game.vehicleDestroy = UI ("Destroyed", true, "0", game.HUDPanel).GetComponent<Text> ();
			game.levelUp = UI ("Level", true, "0", game.HUDPanel).GetComponent<Text> ();
			game.timeInervalDecrease = UI ("SpawnWait", true, "1", game.HUDPanel).GetComponent<Text> ();
			game.levelUpText = UI ("LevelUpText", true, "0").GetComponent<Text> ();
			game.levelUpAnim = UI ("LevelUpAnim", true, "0").GetComponent<Text> ();
			game.levelUpAnim.gameObject.AddComponent<Animator> ();
			game.readyAnim = UI ("Ready", false, "Ready");
			game.goAnim = UI ("Go", false, "Go!");
			game.hurryUpAnim = UI ("HurryUp", false, "Hurry up!");
			game.Replay = UI ("Replay", false);
			game.gameOverPanel = UI ("GameOver", false);
			game.bonusAnim = UI ("Bonus", false, "", game.gameOverPanel);
			game.newHighscoreAnim = UI ("NewHighscore", false, "New highscore!", game.gameOverPanel);
			game.PausePanel = UI ("Pause", false);
			// The toggle is named Music, which is how click finds it.
			game.isOn = UI ("Music", true, null, game.PausePanel).AddComponent<Toggle> ();
			game.difficulty = UI ("Difficulty", false);
			game.manual = UI ("Manual", false);
			game.tips = Enumerable.Range (0, 3).Select (i => UI ("Tip" + i, false, "Tip " + (i + 1), game.manual)).ToArray ();
			game.pointsText = UI ("Points", false, "");
			game.animMultiplierTxt = UI ("Multiplier", false, "");
			game.voices = Enumerable.Range (0, 6).Select (i => UI ("Voice" + i, false, "Voice " + (i + 1))).ToArray ();
		}
		// The first frame runs Awake and Start of every behaviour, then their Update, before
		// anything is printed.
		Engine.Frame ();
	}

	static void Frames (float seconds) {
		// Seconds become whole frames of 1/60 s: wait 0.5 runs 30 frames, and anything under 1/120
		// s runs none.
		for (int i = 0; i < Math.Round (seconds * 60); i++) {
			Engine.Frame ();
		}
	}

	static Vector3 Cell (string lane, string row) {
		// This gives the screen pixel of a cell's centre. For example, lane 1, row 3 is world
		// (-0.65, -0.4), which maps to screen (223.2, 324).
		return Camera.main.WorldToScreenPoint (new Vector3 (Lane (int.Parse (lane)), Row (int.Parse (row)), 0));
	}

	public static void Command (string line) {
		// Words are split on single spaces, so two spaces in a row give an empty word that number
		// parsing rejects.
		string [] w = line.Trim ().Split (' ');
		switch (w [0]) {
		case "wait":
			Frames (float.Parse (w [1]));
			break;
		case "drag":
			// A drag presses at the first cell for one frame, moves one frame per further cell,
			// and releases in one more frame. A trailing unpaired word is ignored.
			Input.mousePosition = Cell (w [1], w [2]);
			Input.mouseDown = Input.mouseHeld = true;
			Engine.Frame ();
			for (int i = 3; i + 1 < w.Length; i += 2) {
				Input.mousePosition = Cell (w [i], w [i + 1]);
				Engine.Frame ();
			}
			// In the release frame the button reads as up and no longer held; Frame clears the
			// down and up edges after each frame.
			Input.mouseHeld = false;
			Input.mouseUp = true;
			Engine.Frame ();
			break;
		case "click":
			// This invokes the public GameController method of that name on the game, with one int
			// argument if a third word is given, so click needs the game scene.
			MethodInfo method = typeof (GameController).GetMethod (w [1]);
			if (method != null) {
				method.Invoke (game, w.Length > 2 ? new object [] { int.Parse (w [2]) } : null);
			} else if (w [1] == game.isOn.name) {
				game.isOn.isOn = !game.isOn.isOn;
				game.SetMusic ();
			} else {
				// Any other name deactivates the first object with that name, as a close button
				// would. First throws if there is none.
				Engine.objects.First (o => o.name == w [1]).SetActive (false);
			}
			Engine.Frame ();
			break;
		case "key":
			// The key counts as released for this one frame only.
			Input.keysUp.Add ((KeyCode)Enum.Parse (typeof (KeyCode), w [1]));
			Engine.Frame ();
			break;
		case "share":
			// Everything after "share " is split on '|'. Four parts share an image and three share
			// text; no frame is run.
			string [] s = line.Trim ().Substring (6).Split ('|');
			if (s.Length > 3) {
				NativeShare.ShareImage (s [0], s [1], s [2], s [3]);
			} else {
				NativeShare.ShareText (s [0], s [1], s [2]);
			}
			break;
		default:
			Console.WriteLine ("commands: wait SECONDS, drag LANE ROW [LANE ROW ...], click NAME [ARG], key Escape, share SUBJECT|TEXT|TITLE[|IMAGEFILE]");
			break;
		}
	}

	// The board by lane and row (row 11 is the slot above the board), the shown panels and texts, and
	// what the Android bridge and the ad service were handed since the last screen.
	public static string Screen () {
		// Only objects active in the hierarchy count, so children of hidden panels are left out.
		List<GameObject> shown = Engine.objects.Where (o => o.activeInHierarchy).ToList ();
		string screen = "";
		for (int row = 11; row >= 0; row--) {
			// Row 11 is printed first, and one-digit rows get a leading space so the columns line
			// up.
			screen += (row < 10 ? " " : "") + row + " |";
			for (int lane = 0; lane < 5; lane++) {
				// A vehicle belongs to a cell when it is within 0.3 of the lane centre and under
				// 0.6 (half a row) from the row centre. A vehicle that is falling therefore shows
				// on the nearer row.
				VehicleCapacity v = shown.Select (o => o.GetComponent<VehicleCapacity> ()).FirstOrDefault (c => c != null 
					&& Math.Abs (c.transform.position.x - Lane (lane)) < 0.3f && Math.Abs (c.transform.position.y - Row (row)) < 0.6f);
				// A cell reads as the tag's first letter, then passengers over room, such as R2/4,
				// padded to six characters. Empty cells show a dot.
				screen += (v == null ? "." : v.tag.Substring (0, 1) + v.absoluteCapacity + "/" + v.maxCapacity).PadLeft (6);
			}
			screen += "\n";
		}
		// In the menu scene, each vehicle that hangs under a parent is listed with that parent's
		// name.
		foreach (GameObject o in shown.Where (o => o.transform.parent != null && o.GetComponent<VehicleCapacity> () != null && menu != null)) {
			screen += o.name + " in " + o.transform.parent.name + "\n";
		}
		// Panels are shown UI objects, below another object, that hold no Text.
		screen += "panels: " + string.Join (", ", shown.Where (o => o.transform.parent != null && o.transform is RectTransform && o.GetComponent<Text> () == null).Select (o => o.name)) + "\n";
		foreach (GameObject o in shown.Where (o => o.GetComponent<Text> () != null)) {
			screen += o.name + ": " + o.GetComponent<Text> ().text + "\n";
		}
		foreach (string call in AndroidJavaObject.log.Skip (logShown)) {
			screen += "android: " + call + "\n";
		}
		foreach (string ad in AdManager.Instance.shown.Skip (adsShown)) {
			screen += "ad: " + ad + "\n";
		}
		// The counts move up only after printing, so each log entry and ad appears on exactly one
		// screen.
		logShown = AndroidJavaObject.log.Count;
		adsShown = AdManager.Instance.shown.Count;
		return screen + (game != null && game.music.mute ? "music: muted\n" : "") + (Application.hasQuit ? "quit\n" : "");
	}
}
