/*
 * Class to keep the score and the level, and to give the points of a merge
 */
public static class ScoreManager {

	public static float score;
	public static int level;

	// Every ten levels add one to the multiplier.
	public static int GetMultiplier () {
		return 1 + level / 10;
	}

	public static int AddScore (int vehicles) {
		int points = vehicles * GetMultiplier ();
		score = score + points;
		return points;
	}
}
