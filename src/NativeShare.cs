/*
 * Forwards static share requests to an Android Java plugin class, passing along the Unity player's
 * current activity. Awake keeps a single instance alive across scenes, and Start fills the static
 * Java references that both share methods use.
 */
using UnityEngine;

public class NativeShare : MonoBehaviour
{
	public static NativeShare instance;
	static AndroidJavaClass pluginClass;
	static AndroidJavaObject currentActivity;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject); //Persistent between scenes
	}

	void Start()
	{
		// Until Start runs these static fields are null, so share calls made earlier fail.
		pluginClass = new AndroidJavaClass("com.zypong.unity.NativeShare");
		AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
	}

	public static void ShareText(string subject, string text, string title)
	{
		// The arguments are passed in this order, with the activity last, and must match the Java
		// method's parameters.
		pluginClass.CallStatic("shareText", subject, text, title, currentActivity);
	}

	public static void ShareImage(string subject, string text, string title, string imageFilename)
	{
		pluginClass.CallStatic("shareImage", subject, text, title, imageFilename, currentActivity);
	}
}
