/*
 * These are xUnit tests that play the game and menu scenes through the example's host and check
 * the shown objects, texts, score, prefs, Android log and ad list that result. Build points the
 * prefs at this instance's temporary file and builds with seed 7, and Ready adds the two clicks a
 * new player needs. Drag rewrites vehicles before dragging over them, so merges don't depend on
 * the random board. xUnit makes a new instance for each test, so each test gets a fresh prefs file
 * that Dispose removes. Engine, score and ads live in statics that Build resets, and tests in one
 * class run one after another.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test builds its scene with the example's builder, on a prefs file of its own, and drives it
// with the example's commands.
public class GameTests : IDisposable {

	/// <summary>
	/// A new GUID per instance keeps tests from reading each other's saved manual, music or
	/// highscore.
	/// </summary>
	readonly string prefs = Path.Combine (Path.GetTempPath (), Guid.NewGuid () + ".prefs");
	GameController game;

	/// <summary>
	/// File.Delete does nothing if the game never wrote the file.
	/// </summary>
	public void Dispose () {
		File.Delete (prefs);
	}

	void Build (string scene = "game") {
		ObscuredPrefs.path = prefs;
		Example.Build (scene, 7);
		game = Example.game;
	}

	// A new game past the manual and the difficulty panel, ready for a drag.
	void Ready () {
		Build ();
		Run ("click CloseManual", "click Difficulty");
	}

	static void Run (params string [] commands) {
		foreach (string c in commands) {
			Example.Command (c);
		}
	}

	static GameObject Find (string name) {
		return Engine.objects.FirstOrDefault (o => o.name == name);
	}

	/// <summary>
	/// This is true only if an object of that name is active and so are all its parents.
	/// </summary>
	static bool Shown (string name) {
		return Engine.objects.Any (o => o.name == name && o.activeInHierarchy);
	}

	static string Text (string name) {
		return Find (name).GetComponent<Text> ().text;
	}

	static VehicleCapacity [] Vehicles () {
		return Engine.objects.Where (o => o.activeInHierarchy).Select (o => o.GetComponent<VehicleCapacity> ()).Where (v => v != null).ToArray ();
	}

	/// <summary>
	/// Single throws unless exactly one shown vehicle sits within 0.1 of the cell's centre, so this
	/// also checks that the vehicle has come to rest there.
	/// </summary>
	static VehicleCapacity At (int lane, int row) {
		return Vehicles ().Single (v => Math.Abs (v.transform.position.x - Example.Lane (lane)) < 0.1f 
			&& Math.Abs (v.transform.position.y - Example.Row (row)) < 0.1f);
	}

	// Sets the vehicles at lane, row pairs to the tag, passengers and capacity given, then drags over them.
	static void Drag (string tag, int [] passengers, int max, params int [] cells) {
		for (int i = 0; i < passengers.Length; i++) {
			// Cells come in lane, row pairs. The length of passengers decides how many vehicles
			// are rewritten, and the drag covers all the cells given.
			VehicleCapacity v = At (cells [2 * i], cells [2 * i + 1]);
			v.gameObject.tag = tag;
			v.absoluteCapacity = passengers [i];
			v.maxCapacity = max;
		}
		Run ("drag " + string.Join (" ", cells));
	}

	[Fact]
	public void StartLaysTheBoardAndShowsTheManualFirst () {
		Build ();
		// 55 vehicles are 5 lanes of 11 rows, 0 to 10, which is a full board.
		Assert.Equal (55, Vehicles ().Length);
		Assert.NotNull (At (4, 10));
		Assert.True (Shown ("Manual") && Shown ("Tip0"));
		Assert.False (Shown ("Difficulty"));
	}

	[Fact]
	public void ManualPagesAndClosesForGood () {
		Build ();
		Run ("click SetTipTrue 1");
		Assert.True (Shown ("Tip1") && !Shown ("Tip0"));
		Run ("click SetTipFalse 1", "click CloseManual");
		Assert.True (Shown ("Difficulty") && !Shown ("Manual"));
		// A rebuild reads the same prefs file, so the closed manual stays closed.
		Build ();
		Assert.True (Shown ("Difficulty") && !Shown ("Manual"));
	}

	[Fact]
	public void ClosingTheDifficultyPanelMakesTheGameReady () {
		Build ();
		Run ("click CloseManual");
		Assert.False (Shown ("HUD"));
		// The sensor is marked full first, to check that closing the difficulty panel marks it
		// empty again.
		game.gameOverLane [2].isEmpty = false;
		Run ("click Difficulty");
		Assert.True (Shown ("HUD") && Shown ("Ready") && Shown ("Replay"));
		Assert.True (game.gameOverLane [2].isEmpty);
	}

	[Fact]
	public void MergeMovesPassengersAndScores () {
		Ready ();
		Drag ("Red", new [] { 1, 1 }, 4, 1, 3, 1, 4);
		Assert.Equal (54, Vehicles ().Length);
		Assert.Equal (2, At (1, 4).absoluteCapacity);
		// A score of 2 is 2 merged vehicles at multiplier 1, since the level is 0.
		Assert.Equal ("2", Text ("Score"));
		Assert.Equal ("1", Text ("Destroyed"));
		Assert.Equal ("55 : 54", Text ("Occupancy"));
		Assert.Equal ("+2", Text ("Points(Clone)"));
		Assert.True (Shown ("Go") && !Shown ("Ready"));
		Run ("wait 0.5");
		// With (1, 3) gone, the merged vehicle drops one row: 1.2 units at 0.2 a frame takes 6
		// frames, well within 0.5 s.
		Assert.Equal (2, At (1, 3).absoluteCapacity);
	}

	[Fact]
	public void MergeRules () {
		Ready ();
		// Three passengers don't fit in a vehicle for two: both stay, nothing scores.
		Drag ("Red", new [] { 2, 1 }, 2, 0, 0, 0, 1);
		Assert.Equal (55, Vehicles ().Length);
		Assert.Equal ("0", Text ("Score"));
		// 1, 2, 1 into vehicles for four: both earlier ones go and the last holds 4, at multiplier 2.
		ScoreManager.level = 10;
		Drag ("Red", new [] { 1, 2, 1 }, 4, 2, 0, 3, 0, 4, 0);
		Assert.Equal (53, Vehicles ().Length);
		Assert.Equal (4, At (4, 0).absoluteCapacity);
		// Three vehicles at multiplier 1 + 10 / 10 = 2 give 6 points.
		Assert.Equal ("+6", Text ("Points(Clone)"));
		Run ("wait 0.5");
		Assert.Equal ("x2", Text ("Multiplier(Clone)"));
		ScoreManager.level = 9;
		// Integer division leaves level 9 at multiplier 1.
		Assert.Equal (1, ScoreManager.GetMultiplier ());
	}

	[Fact]
	public void OtherTagAndLoneVehicleDragsDoNothing () {
		Ready ();
		Drag ("Red", new [] { 1 }, 6, 0, 0);
		Drag ("Blue", new [] { 1 }, 6, 1, 0);
		// Each single-vehicle drag, and the drag over two tags, changes nothing and leaves the
		// game waiting at Ready.
		Run ("drag 0 0 1 0");
		Assert.Equal (55, Vehicles ().Length);
		Assert.True (Shown ("Ready") && !Shown ("Go"));
		Assert.Empty (GameObject.FindGameObjectsWithTag ("Highlighter"));
	}

	[Fact]
	public void StreakPlaysTheVoiceOfItsLevelRow () {
		Ready ();
		Drag ("Red", new [] { 1, 1, 1, 1, 1 }, 6, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
		Run ("wait 1");
		Drag ("Red", new [] { 1, 1 }, 6, 0, 3, 0, 4);
		Assert.True (Shown ("Voice0(Clone)"));
		// levelNumber is raised directly, so the same two-vehicle merge is expected to pick Voice1
		// instead of Voice0.
		game.levelNumber = 10;
		for (int i = 0; i < 2; i++) {
			Run ("wait 2");
			Drag ("Green", new [] { 1, 1, 1, 1, 1 }, 6, 0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
		}
		Run ("wait 2");
		Drag ("Red", new [] { 1, 1 }, 6, 1, 3, 1, 4);
		Assert.True (Shown ("Voice1(Clone)") && !Shown ("Voice0(Clone)"));
	}

	[Fact]
	public void EmptyLanesGetANewVehicleEachInterval () {
		Ready ();
		Drag ("Red", new [] { 1, 1 }, 4, 1, 3, 1, 4);
		TrafficLaneAI lane = game.lanes [1].GetComponent<TrafficLaneAI> ();
		// With every other lane marked as not empty, only lane 1 can receive a new vehicle.
		foreach (GameObject other in game.lanes.Where (l => l != lane.gameObject)) {
			other.GetComponent<TrafficLaneAI> ().isEmpty = false;
		}
		Run ("wait 1.5");
		// The new vehicle has left the slot at 9.2 and rests on row 10, so the lane reads empty
		// again.
		Assert.Equal (lane.transform, At (1, 10).transform.parent);
		Assert.True (lane.isEmpty);
		Run ("wait 1");
		// The next vehicle finds row 10 taken and waits in the slot at row 11, so the lane stays
		// full.
		Assert.Equal (lane.transform, At (1, 11).transform.parent);
		Assert.False (lane.isEmpty);
	}

	[Fact]
	public void EveryTenthPassengerInPlayRaisesTheLevel () {
		Ready ();
		Drag ("Red", new [] { 1, 1 }, 4, 1, 3, 1, 4);
		// A count of 59 puts the passengers one below a multiple of ten.
		game.countPassengers = 59;
		Run ("wait 8");
		Assert.Equal (1, ScoreManager.level);
		Assert.True (Text ("Level") == "1" && Text ("LevelUpText") == "1" && Text ("LevelUpAnim") == "1");
		Assert.Equal ("LevelUp", Find ("LevelUpAnim").GetComponent<Animator> ().lastTrigger);
		// One level is expected to take the spawn wait from 1 to 0.98 and the music pitch from 1
		// to 1.02.
		Assert.Equal ("0.98", Text ("SpawnWait"));
		Assert.Equal (1.02f, game.bgMusic.pitch, 3);
		Assert.True (game.levelUpSound.isPlaying);
	}

	[Fact]
	public void FullBoardEndsTheGameAndKeepsTheHighscore () {
		Ready ();
		Drag ("Red", new [] { 1, 1 }, 4, 1, 3, 1, 4);
		// In 15 s the game runs until it is over. The 2 points are saved as the highscore and read
		// back by the next Build.
		Run ("wait 15");
		Assert.True (Shown ("GameOver") && Shown ("NewHighscore"));
		Assert.Equal (new [] { "banner", "interstitial" }, AdManager.Instance.shown);
		Assert.Equal (2, ObscuredPrefs.GetInt ("Score", 0));
		Build ();
		Assert.Equal (2, (int)game.highscore);
	}

	[Fact]
	public void OccupancyBonusCountsFromTenPercent () {
		Ready ();
		foreach (GameOverLane lane in game.gameOverLane) {
			lane.isEmpty = false;
		}
		ScoreManager.score = 400;
		game.vehicleOccupancyRate = 1.3f;
		// At rate 1.3 no bonus is added.
		game.CheckGameOver ();
		Assert.Equal (400, ScoreManager.score);
		game.vehicleOccupancyRate = 2.0f;
		game.CheckGameOver ();
		// At rate 2.0 the bonus is x0.25, so 400 × 0.25 = 100 is added.
		Assert.Equal (500, ScoreManager.score);
		Assert.Equal ("x0.25", Text ("Bonus"));
		Run ("wait 2.5");
		Assert.True (Shown ("Bonus") && Text ("Score") == "500" && game.bestScore.isPlaying);
	}

	[Fact]
	public void AlteredPrefsOrADetectorFlagTheCheater () {
		Build ();
		// The Manual entry's value is changed but its checksum is kept, so the next read fails the
		// check and onAlterationDetected fires.
		File.WriteAllText (prefs, File.ReadAllText (prefs).Replace ("Manual\t1", "Manual\t0"));
		Run ("wait 0.1");
		Assert.True (game.cheaterDetected);
		File.Delete (prefs);
		Build ();
		Assert.False (game.cheaterDetected);
		// The stub's detector only keeps the callback, so calling it stands for a detection.
		SpeedHackDetector.callback ();
		Assert.True (game.cheaterDetected);
	}

	[Fact]
	public void EscapeMovesTheTaskBackOnAndroidAndQuitsElsewhere () {
		Build ();
		// The platform is set after Build, since Engine.Reset puts it back to LinuxPlayer.
		Application.platform = RuntimePlatform.Android;
		Run ("key Escape");
		Assert.EndsWith ("UnityPlayer.currentActivity.moveTaskToBack(True)", AndroidJavaObject.log.Last ());
		Assert.False (Application.hasQuit);
		Application.platform = RuntimePlatform.LinuxPlayer;
		Run ("key Escape");
		Assert.True (Application.hasQuit);
		// hasQuit is cleared so that StopGame alone is seen to quit.
		Application.hasQuit = false;
		game.StopGame ();
		Assert.True (Application.hasQuit);
	}

	[Fact]
	public void MusicToggleIsSavedAndRestored () {
		Build ();
		Run ("click Music");
		Assert.True (game.music.mute);
		// The muted state survives a rebuild through the prefs file.
		Build ();
		Assert.True (game.music.mute && !game.isOn.isOn);
		Run ("click Music");
		Assert.False (game.music.mute);
	}

	[Fact]
	public void MenuDropsNamedVehiclesIntoLanes () {
		Build ("menu");
		Run ("wait 5");
		VehicleCapacity [] vehicles = Vehicles ();
		Assert.True (vehicles.Length >= 5);
		Assert.StartsWith ("#1_Vehicle", vehicles [0].name);
		// After 5 s every vehicle hangs under one of the lanes, and the first has dropped below y
		// 0.
		Assert.All (vehicles, v => Assert.Contains (v.transform.parent.gameObject, Example.menu.lanes));
		Assert.True (vehicles [0].transform.position.y < 0);
	}

	[Fact]
	public void ShareKeepsOneInstanceAndHandsOnTheActivity () {
		Build ("menu");
		// This adds a second NativeShare; after one frame, only the first one remains.
		new GameObject ("Second", typeof (NativeShare));
		Run ("wait 0.1", "share Hi|Look|Share via", "share Hi|Look|Share via|shot.png");
		Assert.Null (Find ("Second"));
		Assert.NotNull (Find ("NativeShare"));
		// Index 0 is the first call since Build, because Engine.Reset empties the log.
		Assert.EndsWith (".shareText(Hi, Look, Share via, com.unity3d.player.UnityPlayer.currentActivity)", AndroidJavaObject.log [0]);
		Assert.EndsWith (".shareImage(Hi, Look, Share via, shot.png, com.unity3d.player.UnityPlayer.currentActivity)", AndroidJavaObject.log [1]);
	}
}
