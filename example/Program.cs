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
		slimer.physicsSpeed = 1.5f;
		slimer.childScale = 0.5f;
		slimer.allowChild3dRotation = true;
		slimer.PointLight.intensity = 1.2f;
		var jelly = slimer.GetComponent<MeshRenderer>().materials[0];
		jelly.color = new Color(0.2f, 0.8f, 0.4f, 0.9f);
		jelly.mainTexture = Resources.Load<Texture>("Textures/Swirl");
		jelly.SetTexture("_BumpMap", Resources.Load<Texture>("Textures/Bumps"));
		jelly.SetFloat("_Glossiness", 0.7f);
		var glitter = slimer.GetComponent<MeshRenderer>().materials[1];
		glitter.color = new Color(1f, 0.8f, 0f);
		glitter.EnableKeyword("_EMISSION");
		slimer.audioSlimeMove.pitch = 1.3f;

		// The player saves the slime under a label.
		var fname = SlimeStorage.CreateUserFname(args.Length > 0 ? args[0] : "My slime");
		SlimeStorage.Save(SlimeStorage.GetPersistentFname(fname), slimer);
		Console.WriteLine("Saved: " + SlimeStorage.GetPersistentFname(fname));
		Console.WriteLine("Label: " + Slimer.GetSlimeLabel(fname));

		// The shop lists it as the player's own slime, free, with the player's credits (none).
		var loaded = BuildSlime("Loaded slime");
		var listButton = BuildListButton();
		var entry = new SlimeUIElement(fname, listButton, new Texture2D(2, 2, TextureFormat.ARGB32, false), 0);
		entry.AddSelectAction(() => {
			SlimeStorage.Load(fname, loaded);
			entry.Use();
		});
		entry.SetDeletionAllowed(true);
		entry.SetDisplay(0);
		Console.WriteLine("Entry: label '" + GameUtils.FindDeepChild(listButton, "SlimeLabel").GetComponent<Text>().text
			+ "', price " + GameUtils.FindDeepChild(listButton, "PriceText").GetComponent<Text>().text
			+ ", purchased " + entry.IsPurchased + ", new " + entry.IsNew
			+ ", locked " + GameUtils.FindDeepChild(listButton, "LockedPanel").activeSelf
			+ ", available " + GameUtils.FindDeepChild(listButton, "AvailablePanel").activeSelf);

		// The player picks it; the engine then runs a few frames.
		listButton.GetComponent<Button>().onClick.Invoke();
		for (int i = 0; i < 3; i++) {
			loaded.gameObject.SendMessage("Update");
		}

		Console.WriteLine("Loaded: velocityDecay " + loaded.velocityDecay + ", physicsSpeed " + loaded.physicsSpeed
			+ ", movementSoundDecayDuration " + loaded.movementSoundDecayDuration + ", childScale " + loaded.childScale);
		foreach (var mat in loaded.GetComponent<MeshRenderer>().materials) {
			Console.WriteLine("Material: " + mat.name + " " + mat.color + ", texture " + (mat.mainTexture == null ? "none" : mat.mainTexture.name)
				+ ", emission " + mat.IsKeywordEnabled("_EMISSION"));
		}
		Console.WriteLine("Lights: point " + loaded.PointLight.intensity + ", directional " + loaded.DirectionalLight.intensity
			+ ", child " + loaded.childLight.intensity);
		Console.WriteLine("Clips: " + loaded.audioSlimeMove.clip.name + " (pitch " + loaded.audioSlimeMove.pitch + "), "
			+ loaded.audioSlimeStart.clip.name + ", " + loaded.audioSlimeStop.clip.name);
		var count = 0;
		for (int i = 0; i < loaded.transform.childCount; i++) {
			var child = loaded.transform.GetChild(i);
			if (child.name.StartsWith("Bead")) {
				count++;
				Console.WriteLine("Child " + child.name + " at " + child.position + ", material " + child.GetComponent<MeshRenderer>().material.name);
			}
		}
		Console.WriteLine("Children: " + count);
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
