// Stand-in for the Unity engine's player loop (not Unity API): the host calls Engine.Frame to run one
// frame of 1/60 s over every GameObject built so far; Engine.Reset empties the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {

		public const float fallSpeed = 12.0f;
		public static int frame;
		public static List<GameObject> objects = new List<GameObject> ();
		internal static List<Tuple<float, MonoBehaviour, string>> invokes = new List<Tuple<float, MonoBehaviour, string>> ();
		static List<Tuple<float, MonoBehaviour, IEnumerator>> routines = new List<Tuple<float, MonoBehaviour, IEnumerator>> ();
		static List<Tuple<Collider2D, Collider2D>> contacts = new List<Tuple<Collider2D, Collider2D>> ();

		public static void Reset () {
			frame = 0;
			objects.Clear ();
			invokes.Clear ();
			routines.Clear ();
			contacts.Clear ();
			Input.keysUp.Clear ();
			Input.mouseHeld = Input.mouseDown = Input.mouseUp = false;
			Application.hasQuit = false;
			Application.platform = RuntimePlatform.LinuxPlayer;
			AndroidJavaObject.log.Clear ();
		}

		/// <summary>
		/// Unlike in Unity, time moves here only by whole frames of 1/60 s, so every wait is
		/// counted in frames.
		/// </summary>
		public static void Frame () {
			foreach (MonoBehaviour b in Behaviours ().Where (b => !b.awoken)) {
				b.awoken = true;
				Send (b, "Awake");
			}
			foreach (MonoBehaviour b in Behaviours ().Where (b => !b.started)) {
				b.started = true;
				Send (b, "Start");
			}
			foreach (MonoBehaviour b in Behaviours ().Where (b => b.started)) {
				Send (b, "Update");
			}
			foreach (var r in routines.ToList ()) {
				if (r.Item1 <= Time.time + 0.0001f && routines.Remove (r) && objects.Contains (r.Item2.gameObject)) {
					Resume (r.Item2, r.Item3);
				}
			}
			foreach (var i in invokes.ToList ()) {
				if (i.Item1 <= Time.time + 0.0001f && invokes.Remove (i) && objects.Contains (i.Item2.gameObject)) {
					Send (i.Item2, i.Item3);
				}
			}
			Physics ();
			List<GameObject> gone = objects.Where (o => o.destroyAt <= Time.time + 0.0001f).ToList ();
			gone = objects.Where (o => gone.Any (g => Under (o, g))).ToList ();
			foreach (var c in contacts.Where (c => gone.Contains (c.Item1.gameObject) || gone.Contains (c.Item2.gameObject)).ToList ()) {
				Touch (c, "OnTriggerExit2D");
			}
			objects.RemoveAll (gone.Contains);
			frame++;
			Input.keysUp.Clear ();
			Input.mouseDown = Input.mouseUp = false;
		}

		internal static void Resume (MonoBehaviour owner, IEnumerator routine) {
			if (routine.MoveNext ()) {
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				// A routine started during this frame's Update that yields null, or anything other
				// than WaitForSeconds, is queued at the current time and resumes in this same
				// frame's pass. Unity would resume it in the next frame.
				routines.Add (Tuple.Create (Time.time + (wait == null ? 0.0f : wait.seconds), owner, routine));
			}
		}

		static bool Under (GameObject o, GameObject ancestor) {
			return o == ancestor || (o.transform.parent != null && Under (o.transform.parent.gameObject, ancestor));
		}

		static IEnumerable<MonoBehaviour> Behaviours () {
			return objects.Where (o => o.activeInHierarchy).SelectMany (o => o.components.OfType<MonoBehaviour> ()).ToList ();
		}

		static void Send (Component target, string message, params object [] args) {
			MethodInfo method = target.GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null && method.GetParameters ().Length == args.Length) {
				method.Invoke (target, args);
			}
		}

		internal static List<BoxCollider2D> Colliders () {
			return objects.Where (o => o.activeInHierarchy).SelectMany (o => o.components.OfType<BoxCollider2D> ()).ToList ();
		}

		internal static bool Holds (BoxCollider2D c, Vector2 p) {
			Vector3 o = c.transform.position;
			return Math.Abs (p.x - o.x) <= c.size.x / 2 && Math.Abs (p.y - o.y) <= c.size.y / 2;
		}

		// Boxes overlap only strictly: touching is not overlap.
		static bool Overlap (BoxCollider2D a, BoxCollider2D b, int axis) {
			float d = axis == 0 ? a.transform.position.x - b.transform.position.x : a.transform.position.y - b.transform.position.y;
			float reach = axis == 0 ? (a.size.x + b.size.x) / 2 : (a.size.y + b.size.y) / 2;
			return Math.Abs (d) < reach - 0.001f;
		}

		// Bodies fall at fallSpeed, lowest first, until they rest snapped on the top of the solid box under
		// them; then trigger contacts that begin or end are told to both objects' behaviours.
		static void Physics () {
			List<BoxCollider2D> colliders = Colliders ();
			foreach (BoxCollider2D c in colliders.Where (c => c.GetComponent<Rigidbody2D> () != null).OrderBy (c => c.transform.position.y)) {
				float y = c.transform.position.y;
				float bottom = y - c.size.y / 2;
				float support = colliders.Where (s => s != c && !s.isTrigger && Overlap (s, c, 0) && s.transform.position.y < y)
					.Select (s => s.transform.position.y + s.size.y / 2).DefaultIfEmpty (float.MinValue).Max ();
				// Unlike in Unity, where a Rigidbody2D speeds up under gravity, a body here moves
				// down at the fixed fallSpeed of 0.2 units a frame, then snaps onto its support.
				c.transform.position.y = support >= bottom - fallSpeed / 60.0f ? support + c.size.y / 2 : y - fallSpeed / 60.0f;
				float moved = c.transform.position.y - y;
				c.GetComponent<Rigidbody2D> ().velocity = new Vector2 (0, Math.Abs (moved) < 0.0001f ? 0 : moved * 60.0f);
			}
			List<Tuple<Collider2D, Collider2D>> now = new List<Tuple<Collider2D, Collider2D>> ();
			foreach (BoxCollider2D t in colliders.Where (t => t.isTrigger)) {
				foreach (BoxCollider2D c in colliders) {
					if (c.gameObject != t.gameObject && (t.GetComponent<Rigidbody2D> () != null || c.GetComponent<Rigidbody2D> () != null) 
						&& Overlap (t, c, 0) && Overlap (t, c, 1)) {
						now.Add (Tuple.Create ((Collider2D)t, (Collider2D)c));
					}
				}
			}
			foreach (var c in now.Except (contacts).ToList ()) {
				contacts.Add (c);
				Touch (c, "OnTriggerEnter2D");
			}
			foreach (var c in contacts.Except (now).ToList ()) {
				Touch (c, "OnTriggerExit2D");
			}
		}

		static void Touch (Tuple<Collider2D, Collider2D> contact, string message) {
			if (message == "OnTriggerExit2D") {
				contacts.Remove (contact);
			}
			foreach (MonoBehaviour b in contact.Item1.gameObject.components.OfType<MonoBehaviour> ().ToList ()) {
				Send (b, message, contact.Item2);
			}
			foreach (MonoBehaviour b in contact.Item2.gameObject.components.OfType<MonoBehaviour> ().ToList ()) {
				Send (b, message, contact.Item1);
			}
		}
	}
}
