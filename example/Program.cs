// The start: plays the engine's part for the slime scripts, and the player's. It points the engine's
// folders at the Assets folder and a folder for the player's files, builds the scene a designer
// would, sends the engine's messages, saves the slime under the label given as the first argument,
// picks it from the shop's list and loads it into a second slime.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
	public static void Main(string[] args) {
		SetFolders(Path.GetFullPath("Persistent"));
		var slimer = BuildSlime("Slime");
		slimer.velocityDecay = 0.95f;
		slimer.childScale = 0.5f;
		slimer.PointLight.intensity = 1.2f;
		slimer.audioSlimeMove.pitch = 1.3f;
		var materials = slimer.GetComponent<MeshRenderer>().materials;
		materials[0].color = new Color(0.2f, 0.8f, 0.4f, 0.9f);
		materials[0].mainTexture = Resources.Load<Texture>("Textures/Swirl");
		materials[1].color = new Color(1f, 0.8f, 0f);

		// The player saves the slime under a label.
		var fname = SlimeStorage.CreateUserFname(args.Length > 0 ? args[0] : "My slime");
		SlimeStorage.Save(SlimeStorage.GetPersistentFname(fname), slimer);
		Console.WriteLine("Saved " + fname + ", label: " + Slimer.GetSlimeLabel(fname));

		// The shop lists it as the player's own slime, free, with the player's credits (none).
		var loaded = BuildSlime("Loaded slime");
		var button = BuildListButton();
		var entry = new SlimeUIElement(fname, button, new Texture2D(2, 2, TextureFormat.ARGB32, false), 0);
		entry.AddSelectAction(() => {
			SlimeStorage.Load(fname, loaded);
			entry.Use();
		});
		entry.SetDisplay(0);
		Console.WriteLine("Entry: label " + GameUtils.FindDeepChild(button, "SlimeLabel").GetComponent<Text>().text
			+ ", price " + GameUtils.FindDeepChild(button, "PriceText").GetComponent<Text>().text + ", purchased " + entry.IsPurchased
			+ ", locked " + GameUtils.FindDeepChild(button, "LockedPanel").activeSelf + ", available " + GameUtils.FindDeepChild(button, "AvailablePanel").activeSelf);

		// The player picks it; the engine then runs a few frames.
		button.GetComponent<Button>().onClick.Invoke();
		for (int i = 0; i < 3; i++) {
			loaded.gameObject.SendMessage("Update");
		}
		Console.WriteLine("Loaded: velocityDecay " + loaded.velocityDecay + ", childScale " + loaded.childScale
			+ ", lights " + loaded.PointLight.intensity + " " + loaded.DirectionalLight.intensity + " " + loaded.childLight.intensity
			+ ", clips " + loaded.audioSlimeMove.clip.name + " (pitch " + loaded.audioSlimeMove.pitch + ") " + loaded.audioSlimeStart.clip.name + " " + loaded.audioSlimeStop.clip.name);
		foreach (var mat in loaded.GetComponent<MeshRenderer>().materials) {
			Console.WriteLine("Material: " + mat.name + " " + mat.color + (mat.mainTexture == null ? "" : ", texture " + mat.mainTexture.name));
		}
		Console.WriteLine("Children: " + loaded.transform.childCount + ", beads made: " + loaded.childCount);
		for (int i = 0; i < loaded.transform.childCount; i++) {
			Console.WriteLine("Child: " + loaded.transform.GetChild(i).name + " at " + loaded.transform.GetChild(i).position);
		}
	}

	// The engine's folders: the game's assets beside the program, the player's files in persistent.
	public static void SetFolders(string persistent) {
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
		Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
		Application.persistentDataPath = persistent;
	}

	// The scene a designer would build: the slime with two materials, three sounds, three lights and a
	// child mesh, woken as the engine would.
	public static Slimer BuildSlime(string name) {
		var go = new GameObject(name);
		go.AddComponent<MeshRenderer>().materials = new Material[] {
			UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/Jelly")),
			UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/Glitter")) };
		var slimer = go.AddComponent<Slimer>();
		slimer.audioSlimeMove = AddAudio(go, "Move");
		slimer.audioSlimeStart = AddAudio(go, "Start");
		slimer.audioSlimeStop = AddAudio(go, "Stop");
		slimer.PointLight = AddLight(go, "PointLight", LightType.Point, new Vector3(0f, 3f, -4f));
		slimer.DirectionalLight = AddLight(go, "DirectionalLight", LightType.Directional, new Vector3(0f, 0f, -8f));
		slimer.childLight = AddLight(go, "ChildLight", LightType.Point, new Vector3(0f, 0f, -2f));
		slimer.slimelight = slimer.PointLight;
		// The mesh asset comes with a renderer, as the engine imports it.
		slimer.childObject = Resources.Load<GameObject>("Meshes/Bead");
		if (slimer.childObject.GetComponent<MeshRenderer>() == null) {
			slimer.childObject.AddComponent<MeshRenderer>();
		}
		slimer.childMaterials = new Material[] { UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/Bead")) };
		slimer.childCount = 6;
		go.SendMessage("Awake");
		go.SendMessage("Start");
		return slimer;
	}

	static AudioSource AddAudio(GameObject go, string clip) {
		var audio = go.AddComponent<AudioSource>();
		audio.clip = Resources.Load<AudioClip>("Audio/" + clip);
		return audio;
	}

	static Light AddLight(GameObject go, string name, LightType type, Vector3 localPosition) {
		var light = Child(go, name).AddComponent<Light>();
		light.type = type;
		light.intensity = 1f;
		light.color = new Color(1f, 1f, 1f);
		light.transform.localPosition = localPosition;
		return light;
	}

	// The list-button prefab, with the children that SlimeUIElement looks up.
	public static GameObject BuildListButton() {
		var button = new GameObject("ListButton");
		button.AddComponent<RawImage>();
		button.AddComponent<Button>();
		var locked = Child(button, "LockedPanel");
		locked.AddComponent<Button>();
		Child(locked, "CreditSlider").AddComponent<Slider>();
		Child(locked, "PriceText").AddComponent<Text>();
		var available = Child(button, "AvailablePanel");
		available.AddComponent<Button>();
		Child(available, "PriceText").AddComponent<Text>();
		Child(button, "DeleteButton").AddComponent<Button>();
		Child(button, "NewPanel");
		Child(Child(button, "LabelBackground"), "SlimeLabel").AddComponent<Text>();
		return button;
	}

	static GameObject Child(GameObject parent, string name) {
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}
}
