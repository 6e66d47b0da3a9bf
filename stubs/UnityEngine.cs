// Stand-in for the Unity engine (UnityEngine): a plain replacement, not Unity's code, holding only the
// members the game's scripts call and the host-side setters the example needs. Engine.cs runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class Object {

		public static GameObject Instantiate (GameObject original) {
			GameObject clone = new GameObject (original.name + "(Clone)");
			clone.tag = original.tag;
			clone.components.Clear ();
			foreach (Component c in original.components) {
				Component copy = c.CopyTo (clone);
				if (copy is Transform) {
					clone.transform = (Transform)copy;
					clone.transform.parent = null;
				}
			}
			return clone;
		}

		public static GameObject Instantiate (GameObject original, Vector3 position, Quaternion rotation) {
			GameObject clone = Instantiate (original);
			clone.transform.position = position;
			return clone;
		}

		// The object goes at the end of the frame in which t has run out, with its children.
		public static void Destroy (GameObject obj, float t = 0.0f) {
			obj.destroyAt = Math.Min (obj.destroyAt, Time.time + t);
		}

		// There is only one scene here, so every object already survives.
		public static void DontDestroyOnLoad (GameObject target) {
		}
	}

	public class GameObject : Object {

		public string name;
		public string tag = "Untagged";
		public bool activeSelf = true;
		public Transform transform;
		internal List<Component> components = new List<Component> ();
		internal float destroyAt = float.MaxValue;

		// A RectTransform among the types takes the place of the plain Transform, as for UI objects.
		public GameObject (string name, params Type [] types) {
			this.name = name;
			transform = (Transform)AddComponent (types.Contains (typeof (RectTransform)) ? typeof (RectTransform) : typeof (Transform));
			foreach (Type type in types.Where (t => t != typeof (RectTransform))) {
				AddComponent (type);
			}
			Engine.objects.Add (this);
		}

		public Component AddComponent (Type type) {
			Component c = (Component)Activator.CreateInstance (type);
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		public T AddComponent<T> () where T : Component {
			return (T)AddComponent (typeof (T));
		}

		public T GetComponent<T> () {
			return components.OfType<T> ().FirstOrDefault ();
		}

		public void SetActive (bool value) {
			activeSelf = value;
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject [] FindGameObjectsWithTag (string tag) {
			return Engine.objects.Where (o => o.tag == tag && o.activeInHierarchy).ToArray ();
		}
	}

	public class Component : Object {

		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public string tag {
			get { return gameObject.tag; }
		}

		public T GetComponent<T> () {
			return gameObject.GetComponent<T> ();
		}

		// Instantiate copies each component field by field; a copied behaviour has not run yet.
		internal Component CopyTo (GameObject owner) {
			Component copy = (Component)MemberwiseClone ();
			copy.gameObject = owner;
			if (copy is MonoBehaviour) {
				((MonoBehaviour)copy).awoken = ((MonoBehaviour)copy).started = false;
			}
			owner.components.Add (copy);
			return copy;
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Vector3 localScale = new Vector3 (1, 1, 1);
		public Transform parent;

		public void SetParent (Transform p) {
			parent = p;
		}
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin;
		public Vector2 anchorMax;
	}

	public class MonoBehaviour : Component {

		internal bool awoken;
		internal bool started;

		// Runs to the first yield at once; Engine.Frame resumes it when its wait is over.
		public void StartCoroutine (IEnumerator routine) {
			Engine.Resume (this, routine);
		}

		public void Invoke (string methodName, float time) {
			Engine.invokes.Add (Tuple.Create (Time.time + time, this, methodName));
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds (float seconds) {
			this.seconds = seconds;
		}
	}

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2 (float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero {
			get { return new Vector2 (0, 0); }
		}

		public float magnitude {
			get { return (float)Math.Sqrt (x * x + y * y); }
		}

		public static implicit operator Vector3 (Vector2 v) {
			return new Vector3 (v.x, v.y, 0);
		}

		public static implicit operator Vector2 (Vector3 v) {
			return new Vector2 (v.x, v.y);
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Quaternion {
		public static Quaternion identity {
			get { return new Quaternion (); }
		}
	}

	public static class Random {
		static System.Random random = new System.Random ();

		public static void InitState (int seed) {
			random = new System.Random (seed);
		}

		// The upper bound is exclusive, as in Unity.
		public static int Range (int min, int max) {
			return random.Next (min, max);
		}
	}

	public static class Mathf {
		public static float Round (float f) {
			return (float)Math.Round (f);
		}
	}

	public static class Time {
		public static float time {
			get { return Engine.frame / 60.0f; }
		}
	}

	public enum KeyCode { Escape }

	public enum RuntimePlatform { LinuxPlayer, Android }

	// Edges (down, up, key up) last one frame; the host sets them between frames.
	public static class Input {
		public static Vector3 mousePosition;
		public static bool mouseHeld;
		public static bool mouseDown;
		public static bool mouseUp;
		public static List<KeyCode> keysUp = new List<KeyCode> ();

		public static bool GetKeyUp (KeyCode key) {
			return keysUp.Contains (key);
		}

		public static bool GetMouseButtonDown (int button) {
			return mouseDown;
		}

		public static bool GetMouseButton (int button) {
			return mouseHeld;
		}

		public static bool GetMouseButtonUp (int button) {
			return mouseUp;
		}
	}

	public static class Application {
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static int targetFrameRate = -1;
		public static bool hasQuit;

		public static void Quit () {
			hasQuit = true;
		}
	}

	// The Android bridge: each call is written to log as "class.method(args)".
	public class AndroidJavaObject : IDisposable {
		public static List<string> log = new List<string> ();
		protected string className;

		public AndroidJavaObject (string className) {
			this.className = className;
		}

		public T Call<T> (string methodName, params object [] args) {
			log.Add (className + "." + methodName + "(" + string.Join (", ", args) + ")");
			return default (T);
		}

		public override string ToString () {
			return className;
		}

		// The stand-in holds no Java reference, so there is nothing to release.
		public void Dispose () {
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {

		public AndroidJavaClass (string className) : base (className) {
		}

		public void CallStatic (string methodName, params object [] args) {
			Call<object> (methodName, args);
		}

		public T GetStatic<T> (string fieldName) {
			return (T)(object)new AndroidJavaObject (className + "." + fieldName);
		}
	}

	public class Collider2D : Component {
		public bool isTrigger;
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size;
	}

	public class Rigidbody2D : Component {
		public Vector2 velocity;
	}

	public struct RaycastHit2D {
		public Collider2D collider;

		public Transform transform {
			get { return collider.transform; }
		}

		public static implicit operator bool (RaycastHit2D hit) {
			return hit.collider != null;
		}
	}

	public static class Physics2D {
		// Only point queries are made here: the solid collider that holds the origin.
		public static RaycastHit2D Raycast (Vector2 origin, Vector2 direction) {
			return new RaycastHit2D { collider = Engine.Colliders ().FirstOrDefault (c => !c.isTrigger && Engine.Holds (c, origin)) };
		}
	}

	// An orthographic camera centred on its position, orthographicSize world units from centre to top.
	public class Camera : Component {
		public static Camera main;
		public float orthographicSize;
		public int pixelWidth;
		public int pixelHeight;

		float height {
			get { return 2 * orthographicSize; }
		}

		float width {
			get { return height * pixelWidth / pixelHeight; }
		}

		public Vector3 ScreenToWorldPoint (Vector3 p) {
			return new Vector3 (transform.position.x + (p.x / pixelWidth - 0.5f) * width, 
				transform.position.y + (p.y / pixelHeight - 0.5f) * height, 0);
		}

		public Vector3 WorldToViewportPoint (Vector3 p) {
			return new Vector3 ((p.x - transform.position.x) / width + 0.5f, (p.y - transform.position.y) / height + 0.5f, 0);
		}

		public Vector3 WorldToScreenPoint (Vector3 p) {
			Vector3 v = WorldToViewportPoint (p);
			return new Vector3 (v.x * pixelWidth, v.y * pixelHeight, 0);
		}
	}

	public class AudioSource : Component {
		public bool mute;
		public float pitch = 1.0f;
		public bool isPlaying;

		public void Play () {
			isPlaying = true;
		}
	}

	public class Animator : Component {
		public string lastTrigger;

		public void SetTrigger (string name) {
			lastTrigger = name;
		}
	}
}
