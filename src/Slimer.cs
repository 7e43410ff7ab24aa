using UnityEngine;
using System.Collections.Generic;

public enum RenderQuality { Low, High }

public enum SpecialEffect { None }

public enum FlipProtectionLevel { None }

public class Slimer : MonoBehaviour {
	public static RenderQuality renderQuality = RenderQuality.High;

	public Color ambientLightColor;
	public SpecialEffect specialEffect;
	public bool overrideTextureHue;
	public float textureHue;

	// Physics Parameters
	public bool applyInitialForces;
	public float refractionLevel;
	public float velocityDecay;
	public float stretchFactor;
	public float tightnessFactor;
	public float physicsSpeed;
	public float materialStickiness;
	public float relativeMovementConstraint;
	public bool isFixedDuringSwipe = true;
	public FlipProtectionLevel flipProtectionLevel;
	public float fingerPressStrength;
	public float fingerRadius = 1;
	public float fingerStrength = 1;
	public bool isStickyBubble;
	public float bubbleFrequency;

	// Audio
	public AudioSource audioSlimeMove;
	public AudioSource audioSlimeStart;
	public AudioSource audioSlimeStop;
	public float movementSoundDecayDuration = 0.8f;
	public bool isStartAudioPlaying;

	// Light: slimelight is the one the slime is lit by now; a loaded slime drives all three others.
	public Light slimelight;
	public Light PointLight;
	public Light DirectionalLight;
	public Light childLight;

	// Children
	public GameObject childObject;
	public Material[] childMaterials;
	public int childCount;
	public bool allowChild3dRotation;
	public float childScale = 1;

	// The slime's surface: rows of xmax vertices that the children ride on.
	const int xmax = 10;
	public Vector3[] vertices;
	List<ChildSlime> children = new List<ChildSlime>();

	void Awake() {
		// Saves go to the persistent Slimes/ folder, so it must be there before the first one.
		System.IO.Directory.CreateDirectory(SlimeStorage.GetPersistentFilePath());
		// Nothing moves the surface yet: a flat grid, one unit across.
		vertices = new Vector3[xmax * xmax];
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i] = new Vector3((i % xmax) / (xmax - 1f) - 0.5f, (i / xmax) / (xmax - 1f) - 0.5f, 0f);
		}
	}

	void Update() {
		foreach (var child in children) {
			child.Update(vertices);
		}
	}

	// Builds the children anew from childObject, childMaterials, childCount and childScale.
	public void Init() {
		foreach (var child in children) {
			child.Destroy();
		}
		children.Clear();
		if (childObject == null) {
			return;
		}
		for (int i = 0; i < childCount; i++) {
			var go = Instantiate(childObject);
			go.transform.parent = transform;
			if (childMaterials != null) {
				go.GetComponent<MeshRenderer>().material = childMaterials[i % childMaterials.Length];
			}
			// Not in the last row or column, so that v + xmax + 1 stays on the grid and in the next row.
			int vertex = Random.Range(0, xmax - 1) * xmax + Random.Range(0, xmax - 1);
			children.Add(new ChildSlime(go, vertex, xmax, childScale, allowChild3dRotation));
		}
	}

	// The label that CreateUserFname put into a user slime's name; "" for any other name.
	public static string GetSlimeLabel(string name) {
		if (!name.StartsWith(SlimeStorage.USER_SLIME_PREFIX) || name.IndexOf('@') < 0) {
			return string.Empty;
		}
		return GameUtils.Base64Decode(name.Substring(name.IndexOf('@') + 1));
	}

	public static string FormatCredit(int credit) {
		return credit.ToString();
	}
}
