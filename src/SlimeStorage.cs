/*
 * Converts Unity materials and lights into serializable records and back, and writes and reads
 * slime files made of a fixed header code, a three-byte version and a binary-serialized SlimeData.
 * MaterialData stores colors, floats and texture names, and rebuilds a material by cloning a named
 * resource and loading textures from folders chosen by render quality; user-drawn main textures
 * travel as PNG bytes instead. LightData stores a light's settings and, on apply, rescales
 * intensity by distance from the origin when the stored and target light types differ.
 * SlimeStorage builds file paths, prefers a file in persistent storage over the bundled asset, and
 * checks the header and version before deserializing.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable]
public class MaterialData {
	public string name;
	public SerializableColor color;
	public string mainTx;
	public string normalTx;
	public string detailAlbedoTx;
	public string metallicTx;
	public float smoothness;
	public float smoothnessMetallic;
	public float metallic;
	public float normalScale;
	public SerializableVector3 txOffset;
	public SerializableVector3 txScale;
	public bool isEmission;
	public SerializableColor emissionColor;
	/// <summary>
	/// Filled only when the main texture is the user texture; Apply then decodes these bytes rather
	/// than loading a resource by name.
	/// </summary>
	public byte[] userTexturePng;
	public byte[] version;

	public MaterialData(Material mat) {
		version = SlimeStorage.currentVersion;
		// With a null material every field except version keeps its default value.
		if (mat != null) {
			name = GameUtils.CleanObjName(mat.name);
			if (mat.shader.name == "Mobile/Particles/VertexLit Blended") {
				// Particle material case. Deal with emission color here.
				color = mat.GetColor("_EmisColor");
			} else {
				color = mat.color;
			}
			Debug.Log(">>>>>>>> " + mat.shader.name + " / " + mat.name + ": " + color);
			mainTx = (mat.mainTexture == null) ? string.Empty : mat.mainTexture.name;
			// Apply gives a decoded user texture this same name, so saving a restored material
			// exports the PNG bytes again.
			if (mainTx == SlimeStorage.USER_TEXTURE) {
				// User-made textures need to be exported as PNG bytes.
				var userTexture = (Texture2D)mat.mainTexture;
				userTexturePng = userTexture.EncodeToPNG();
			}
			var normalMap = mat.GetTexture("_BumpMap");
			normalTx = (normalMap == null) ? string.Empty : normalMap.name;
			var detailAlbedoMap = mat.GetTexture("_DetailAlbedoMap");
			detailAlbedoTx = (detailAlbedoMap == null) ? string.Empty : detailAlbedoMap.name;
			var metallicMap = mat.GetTexture("_MetallicGlossMap");
			metallicTx = (metallicMap == null) ? string.Empty : metallicMap.name;
			metallic = mat.GetFloat("_Metallic");
			smoothness = mat.GetFloat("_GlossMapScale");
			smoothnessMetallic = mat.GetFloat("_Glossiness");
			normalScale = mat.GetFloat("_BumpScale");
			txOffset = mat.mainTextureOffset;
			txScale = mat.mainTextureScale;
			isEmission = mat.IsKeywordEnabled("_EMISSION");
			emissionColor = mat.GetColor("_EmissionColor");
		}
	}

	/// <summary>
	/// Clones the resource named by name from the quality-dependent material folder, then
	/// overwrites its settings with Apply; returns null with a warning when the resource is
	/// missing.
	/// </summary>
	public Material GetMaterial() {
		if (this.name == string.Empty) {
			// Slimes with no material.
			return null;
		}
		var path = SlimeStorage.MATERIAL_PATH + name;
		var mat = Resources.Load<Material>(path);
		if (mat == null) {
			Debug.LogWarning("Unable to load material: " + path);
			return null;
		}
		// Instantiate the original material otherwise we'll change the original too.
		mat = UnityEngine.Object.Instantiate(mat);
		this.Apply(mat);
		return mat;
	}

	/// <summary>
	/// Null or empty names give null, which Apply passes to SetTexture to clear that slot. Below
	/// High quality the Low folder is tried first.
	/// </summary>
	Texture LoadTexture(string txname) {
		if (string.IsNullOrEmpty(txname)) {
			return null;
		}
		Texture texture = null;
		if (Slimer.renderQuality != RenderQuality.High) {
			texture = Resources.Load<Texture>(SlimeStorage.TEXTURE_LOW_PATH + txname);
		}
		if (texture == null) {
			// Load from High resource folder whenever we don't want to use Low or
			// the Low Texture didn't exist.
			texture = Resources.Load<Texture>(SlimeStorage.TEXTURE_PATH + txname);
		}
		return texture;
	}

	public void Apply(Material mat) {
		mat.color = color;
		// Emission color also needs to be changed; the shader doesn't take mat.color for this.
		mat.SetColor("_EmisColor", color);
		if (userTexturePng != null) {
			// The 2x2 size is only a starting size; LoadImage replaces it with the PNG's own
			// dimensions.
			var userTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			userTexture.LoadImage(userTexturePng);
			// Clamp stops the user texture from repeating when the stored offset or scale moves
			// UVs past its edges.
			userTexture.wrapMode = TextureWrapMode.Clamp;
			userTexture.name = mainTx;
			userTexture.Apply();
			mat.mainTexture = userTexture;
		} else {
			mat.mainTexture = (mainTx == string.Empty) ? null : LoadTexture(mainTx);
		}
		mat.SetTexture("_BumpMap", LoadTexture(normalTx));
		var detailAlbedoMap = LoadTexture(detailAlbedoTx);
		mat.SetTexture("_DetailAlbedoMap", detailAlbedoMap);
		// Detail and metallic keywords follow whether the map actually loaded, so a missing
		// texture switches that shader feature off.
		SetKeyword(mat, "_DETAIL_MULX2", detailAlbedoMap != null);
		var metallicMap = LoadTexture(metallicTx);
		mat.SetTexture("_MetallicGlossMap", metallicMap);
		SetKeyword(mat, "_METALLICGLOSSMAP", metallicMap != null);
		mat.SetFloat("_Metallic", metallic);
		// The one stored smoothness value feeds both _Shininess and _GlossMapScale.
		mat.SetFloat("_Shininess", smoothness);
		mat.SetFloat("_GlossMapScale", smoothness);
		mat.SetFloat("_Glossiness", smoothnessMetallic);
		mat.SetFloat("_BumpScale", normalScale);
		mat.mainTextureOffset = txOffset;
		mat.mainTextureScale = txScale;
		if (isEmission) {
			mat.EnableKeyword("_EMISSION");
		} else {
			mat.DisableKeyword("_EMISSION");
		}
		mat.SetColor("_EmissionColor", emissionColor);
	}

	// Warn if keyword wasn't already enabled. This could indicate that the shader doesn't support this keyword.
	void SetKeyword(Material mat, string keyword, bool isEnabled) {
		// The check fires on any change of state, whether enabling or disabling.
		if (mat.IsKeywordEnabled(keyword) != isEnabled) {
			Debug.LogWarning("Keyword was not previously enabled. This will probably not work on a mobile device");
		}
		if (isEnabled) {
			mat.EnableKeyword(keyword);
		} else {
			mat.DisableKeyword(keyword);
		}
	}
}

[Serializable]
public class LightData {
	public bool isActive;
	public LightType lightType;
	public float lightIntensity;
	public SerializableColor lightColor;
	public SerializableVector3 lightLocalPos;
	public SerializableQuaternion lightLocalRotation;
	public byte[] version;

	public LightData() { version = SlimeStorage.currentVersion; }
	/// <summary>
	/// Records local position and rotation, so Apply restores the light relative to its parent.
	/// </summary>
	public LightData(Light l) {
		version = SlimeStorage.currentVersion;
		isActive = l.gameObject.activeSelf;
		lightType = l.type;
		lightIntensity = l.intensity;
		lightColor = l.color;
		lightLocalPos = l.transform.localPosition;
		lightLocalRotation = l.transform.localRotation;
	}

	public void Apply(Light l) {
		if (l == null) {
			return;
		}
		l.color = lightColor;
		l.transform.localPosition = lightLocalPos;
		l.transform.localRotation = lightLocalRotation;
		// Same type: intensity is copied as is. Otherwise it is rescaled using the light's world
		// distance from the origin, with 4 as the reference distance.
		if (lightType == l.type) {
			l.intensity = lightIntensity;
		} else if (lightType == LightType.Point && l.type == LightType.Directional) {
			// Convert light to a directional light
			if (this.lightLocalRotation.ToQuaternion() == Quaternion.identity) {
				// A stored identity rotation gives no direction, so the light is aimed at the
				// origin; if that still leaves identity, a fixed tilt is used.
				l.transform.LookAt(Vector3.zero);
				if (l.transform.localRotation == Quaternion.identity) {
					l.transform.localEulerAngles = new Vector3(10f, -8f, 0f);
				}
			}
			var dist = l.transform.position.magnitude;
			Debug.Log(">>>>>>>> lightIntensity: " + lightIntensity + ", distance: " + dist);
			// min 0.5, max 1.7
			var distCorr = 4f / Mathf.Max(dist, 0.1f);
			l.intensity = Mathf.Clamp(lightIntensity * distCorr, 0.5f, 1.7f);
		} else if (this.lightType == LightType.Directional && l.type == LightType.Point) {
			// Convert light to a point light.
			// r=4, min 0.5
			var dist = l.transform.position.magnitude;
			// Inverse of the point-to-directional branch: stored intensity 1 at distance 8 gives
			// 2; at distance 1 it gives 0.25, raised to the 0.5 floor.
			float distCorr = Mathf.Max(dist, 0.1f) / 4;
			l.intensity = Mathf.Max(0.5f, lightIntensity * distCorr);
		} else {
			Debug.LogError("Unsupported light types: (lightType=" + lightType + ", l.type=" + l.type);
			// Other type pairs fall back to copying intensity unchanged after logging.
			l.intensity = lightIntensity;
		}
	}
}

public class SlimeStorage {
	/// <summary>
	/// Written after the header code on every save; files with a higher version are refused on
	/// load.
	/// </summary>
	public static Byte[] currentVersion = { 1, 6, 0 };
	/// <summary>
	/// Header bytes written first by Save and matched byte by byte in GetDataVersion.
	/// </summary>
	private static Byte[] slimeFileCode = { 0x09, 0x08, 0x00, 0x01, 0x06, 0x07, 0x00, 0x02 };
	public const string USER_TEXTURE = "__user";
	public const string USER_SLIME_PREFIX = "__user_";

	public const string AUDIO_PATH = "Audio/";
	public const string MATERIAL_HIGH_PATH = "Materials/";
	public const string MATERIAL_LOW_PATH = "Materials-Low/";
	public const string MESH_PATH = "Meshes/";
	public const string TEXTURE_PATH = "Textures/";
	public const string TEXTURE_LOW_PATH = "Textures-Low/";
	public const string SLIME_PATH = "Slimes/";
	public const string ICON_PATH = "Icons/";

	/// <summary>
	/// Evaluated at each access, so materials loaded after a render quality change come from the
	/// matching folder.
	/// </summary>
	public static string MATERIAL_PATH {
		get {
			return (Slimer.renderQuality == RenderQuality.High) ? MATERIAL_HIGH_PATH : MATERIAL_LOW_PATH;
		}
	}

	/// <summary>
	/// Needs at least three bytes; any later bytes are ignored.
	/// </summary>
	public static Int64 VerToNum(Byte[] v) {
		return VerToNum(v[0], v[1], v[2]);
	}
	/// <summary>
	/// Each byte is its own base-256 digit, so numeric order matches version order: 1.6.0 becomes
	/// 65536 + 1536 = 67072, above 1.5.255 = 67071.
	/// </summary>
	public static Int64 VerToNum(Byte v0, Byte v1 = 0, Byte v2 = 0) {
		// Convert from 3-byte version (v[0].v[1].v[2]) to a comparable number
		return v0 * 256 * 256 + v1 * 256 + v2;
	}

	public static string VerToStr(Byte[] v) {
		return v[0] + "." + v[1] + "." + v[2];
	}

	// Try loading the user's file first, and if it doesn't exist, use the one
	// from the assets.
	public static string SolveSlimeFilename(string fname) {
		var persistentFname = SlimeStorage.GetPersistentFname(fname);
		if (File.Exists(persistentFname)) {
			return persistentFname;
		}
		return SlimeStorage.GetAssetFname(fname);
	}

	public static string GetSortableFilename(string prefix, string suffix = "") {
		// Get the timestamp of Jan 1st 2100 at UTC.
		var jan1_2100 = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// Number of seconds left until Jan 1st 2100, so newer names sort first.
		long secsFromFuture = (long)(jan1_2100 - DateTime.UtcNow).TotalSeconds;
		// The suffix is appended only when non-empty, so the default gives just prefix plus
		// seconds count.
		var ret = prefix + secsFromFuture;
		if (suffix != string.Empty) {
			ret += suffix;
		}
		return ret;
	}

	/// <summary>
	/// Result is USER_SLIME_PREFIX, the seconds count, '@', then the Base64 label, so names sort
	/// newest first and the label can be recovered after '@'.
	/// </summary>
	public static string CreateUserFname(string label) {
		// Let us store base64-encoded labels within our file name in order to preserve the label exactly.
		label = GameUtils.Base64Encode(label);
		return GetSortableFilename(SlimeStorage.USER_SLIME_PREFIX, "@" + label);
	}

	public static string GetPersistentFname(string fname) {
		// Persistent and asset names share the SLIME_PATH and .slm layout, so one base name
		// resolves to either location.
		return Path.Combine(Application.persistentDataPath, SLIME_PATH + fname + ".slm");
	}
	public static string GetAssetFname(string fname) {
		return Path.Combine(Application.streamingAssetsPath, SLIME_PATH + fname + ".slm");
	}
	public static string GetAssetIconFname(string fname) {
		return Path.Combine(Application.streamingAssetsPath, SlimeStorage.ICON_PATH + fname + ".jpg");
	}
	public static string GetPersistentIconFname(string fname) {
		return Path.Combine(Application.persistentDataPath, SlimeStorage.ICON_PATH + fname + ".jpg");
	}
	public static string GetPersistentFilePath() {
		return Path.Combine(Application.persistentDataPath, SLIME_PATH);
	}
	public static string GetPersistentIconPath() {
		return Path.Combine(Application.persistentDataPath, SlimeStorage.ICON_PATH);
	}

	public static void Save(string fname, Slimer slimer) {
		// Only the empty name is rejected here.
		if (fname == string.Empty) {
			Debug.LogError("Missing file name");
			return;
		}

		var data = new SlimeData(slimer);

		var bf = new BinaryFormatter();
		var file = File.Create(fname);
		// Write order must match read order in GetDataVersion and GetSlimeData: header code,
		// version bytes, then the serialized object.
		file.Write(slimeFileCode, 0, slimeFileCode.Length);
		file.Write(currentVersion, 0, currentVersion.Length);
		bf.Serialize(file, data);
		file.Close();
		var fi = new FileInfo(fname);
		Debug.Log("Cutout '" + fname + "' saved (size=" + (fi.Length / 1024) + " KB)");
	}

	/// <summary>
	/// Reads from the stream's current position, so it must run before deserializing. A header
	/// mismatch throws IOException; any failure is logged and rethrown to the caller.
	/// </summary>
	private static Byte[] GetDataVersion(Stream data, Byte[] code) {
		var version = new Byte[currentVersion.Length];
		try {
			var buf = new Byte[code.Length];
			data.Read(buf, 0, buf.Length);
			var codeMatch = true;
			for (int i = 0; i < code.Length; i++) {
				if (buf[i] != code[i]) {
					codeMatch = false;
					break;
				}
			}
			if (!codeMatch) {
				throw new IOException("Illegal CutoutStorage file header");
			}
			// The version array has currentVersion's length, three bytes.
			data.Read(version, 0, version.Length);
		} catch (Exception ex) {
			Debug.LogException(ex);
			throw;
		}
		return version;
	}

	public static SlimeData GetSlimeData(string fname) {
		fname = SolveSlimeFilename(fname);
		Debug.Log("Loading slime data from: " + fname);
		var bf = new BinaryFormatter();
		SlimeData data = null;
		// The whole file is read into memory and then parsed from a MemoryStream.
		var bytes = GameUtils.ReadFromFile(fname).bytes;
		Stream sr = new MemoryStream(bytes);
		try {
			var version = GetDataVersion(sr, slimeFileCode);
			// Accepts versions from 1.0.0 up to currentVersion inclusive; a 1.7.0 file (67328)
			// would be refused.
			if (VerToNum(version) < VerToNum(1, 0, 0) || VerToNum(version) > VerToNum(currentVersion)) {
				throw new SerializationException("Unsupported file version: " + VerToStr(version));
			}
			if (VerToNum(version) <= VerToNum(currentVersion)) {
				data = (SlimeData)bf.Deserialize(sr);
			}
		} catch (Exception ex) {
			Debug.LogException(ex);
			throw;
		} finally {
			sr.Close();
		}
		// Exceptions propagate after logging, so callers see a failed load as an exception.
		return data;
	}

	/// <summary>
	/// Resolves and parses the file, then pushes the stored state onto the given Slimer; a null
	/// result leaves it unchanged.
	/// </summary>
	public static void Load(string fname, Slimer slimer) {
		var data = GetSlimeData(fname);
		if (data != null) {
			data.Apply(slimer);
		}
	}
}

/// <summary>
/// Holds one averaged local-space offset, set to the zero vector on construction.
/// </summary>
class FingerData {
	public Vector3 averageLocalDelta;
	public FingerData() {
		averageLocalDelta = Vector3.zero;
	}
}
