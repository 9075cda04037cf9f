using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Bootstrap on the _preload scene. It copies the managers on _app into static fields, keeps this
/// object across loads and loads build index 1.
/// </summary>
public class App : MonoBehaviour {

	public static GdNetwork network;
	public static GdGame game;
	public static GdSfx sfx;
	public static GdInput input;
	public static GdPrefabManager prefabs;
	public static Guid clientGuid = new Guid();
	public static float pixelPerUnit = 16f;

	void Awake() {
		// force to start the scene we want (when launching from wrong 
		// scene)
		GameObject g = safeFind("_app");
		network = SafeComponent<GdNetwork>(g);
		sfx = SafeComponent<GdSfx>(g);
		input = SafeComponent<GdInput>(g);
		game = SafeComponent<GdGame>(g);
		prefabs = SafeComponent<GdPrefabManager>(g);
		DontDestroyOnLoad(this.gameObject);
		// The statics are assigned before this load, so scripts in the loaded scene can use App.*
		// from the start.
		SceneManager.LoadScene(1);
	}

	// Update is called once per frame
	void Update() {
		// The Menu button quits. In the editor, Application.Quit has no effect.
		if (input.GetButtonDown(Axis.Menu)) 
            Application.Quit();
	}

	// utility method: same as GameObject.Find, but will 
	// write a warning to console log if gameObject not found in scene
	private static GameObject safeFind(string s) {
		GameObject g = GameObject.Find(s);
		if (g == null) { // not found, complain
			ComplainAbout("GameObject " + s + " not in _preload scene.");
		}
		return g;
	}

	// utility method: as GameObject.GetComponent,
	// writes warning in console log if component not found
	// for instance with script "foo" on gameobject "bar",
	// SafeComponent<foo>(bar) will warn if foo is missing
	private static T SafeComponent<T>(GameObject g) {
		// If a component is missing, this warns and returns null. It does not stop execution.
		T t = g.GetComponent<T>();
		if (t == null) { // not found, complain
			ComplainAbout("Component " + typeof(T) + " not in _preload scene.");
		}
		return t;
	}

	private static void ComplainAbout(string offense) {
		Debug.LogWarning("Cannot proceed: " + offense);
		Debug.LogWarning("Make sure you launched from _preload scene.");
	}
}
