// Replacement for the anti-cheat library (CodeStage.AntiCheat), written from the game's calls: values kept
// XOR-ed with a key, and prefs that persist in one file with a checksum on each entry. Detecting speed
// hacks, injection or memory cheats is not rebuilt here; the speed-hack detector keeps its callback for a
// host to fire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CodeStage.AntiCheat.ObscuredTypes {

	public struct ObscuredInt {
		static readonly int key = new Random ().Next ();
		int hidden;

		public static implicit operator ObscuredInt (int value) {
			return new ObscuredInt { hidden = value ^ key };
		}

		public static implicit operator int (ObscuredInt value) {
			return value.hidden ^ key;
		}
	}

	public struct ObscuredBool {
		ObscuredInt hidden;

		public static implicit operator ObscuredBool (bool value) {
			return new ObscuredBool { hidden = value ? 1 : 0 };
		}

		public static implicit operator bool (ObscuredBool value) {
			return value.hidden == 1;
		}
	}

	// One line an entry: key, value and a checksum of both. An entry whose checksum fails is reported
	// to onAlterationDetected and read as the default.
	public static class ObscuredPrefs {

		public static string path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "game-prefs.txt");
		public static Action onAlterationDetected;

		static Dictionary<string, string []> Read () {
			return !File.Exists (path) ? new Dictionary<string, string []> () 
				: File.ReadAllLines (path).Select (l => l.Split ('\t')).Where (e => e.Length == 3).ToDictionary (e => e [0]);
		}

		static string Checksum (string key, string value) {
			return Convert.ToHexString (SHA256.HashData (Encoding.UTF8.GetBytes (key + "\t" + value))).Substring (0, 16);
		}

		public static bool HasKey (string key) {
			return Read ().ContainsKey (key);
		}

		public static int GetInt (string key, int defaultValue) {
			string [] entry;
			if (!Read ().TryGetValue (key, out entry)) {
				return defaultValue;
			}
			if (entry [2] != Checksum (key, entry [1])) {
				if (onAlterationDetected != null) {
					onAlterationDetected ();
				}
				return defaultValue;
			}
			return int.Parse (entry [1]);
		}

		public static void SetInt (string key, int value) {
			Dictionary<string, string []> entries = Read ();
			entries [key] = new [] { key, "" + value, Checksum (key, "" + value) };
			Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (path)));
			File.WriteAllLines (path, entries.Values.Select (e => string.Join ("\t", e)));
		}

		public static bool GetBool (string key) {
			return GetInt (key, 0) == 1;
		}

		public static void SetBool (string key, bool value) {
			SetInt (key, value ? 1 : 0);
		}

		// Every Set is written through at once.
		public static void Save () {
		}
	}
}

namespace CodeStage.AntiCheat.Detectors {

	public static class ObscuredCheatingDetector {

		public static void StartDetection (Action onDetection) {
		}
	}

	public static class SpeedHackDetector {
		public static Action callback;

		public static void StartDetection (Action onDetection) {
			callback = onDetection;
		}
	}

	public static class InjectionDetector {

		public static void StartDetection (Action onDetection) {
		}
	}
}
