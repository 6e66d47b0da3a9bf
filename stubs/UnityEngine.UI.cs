// Stand-in for Unity's UI module (UnityEngine.UI): only the members the game's scripts call.
namespace UnityEngine.UI {

	public class Text : Component {
		public string text;
	}

	public class Toggle : Component {
		public bool isOn = true;
	}
}
