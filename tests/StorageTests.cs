/*
 * Saves slimes built as Program builds them into a fresh temporary folder and loads them into a
 * second slime. It then checks what comes back: fields, clips, lights, materials and user
 * textures, plus user files over asset files, low render quality, light conversion, old versions
 * and refused files. Logged captures console output, where the stubbed Debug writes, so that
 * messages can be checked.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// The engine's state (folders, resources, prefs, render quality) is shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StorageTests {
	/// <summary>
	/// Each test gets a new folder, with StreamingAssets moved into it too, so asset-file saves
	/// don't land beside the program.
	/// </summary>
	public StorageTests() {
		var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Program.SetFolders(folder);
		Application.streamingAssetsPath = Path.Combine(folder, "StreamingAssets");
	}

	/// <summary>
	/// Saves to the persistent path but loads by the bare name, and the loading slime starts with
	/// its own built defaults.
	/// </summary>
	public static Slimer SaveAndLoad(Slimer slimer, string fname = "Test") {
		SlimeStorage.Save(SlimeStorage.GetPersistentFname(fname), slimer);
		var loaded = Program.BuildSlime("Loaded");
		SlimeStorage.Load(fname, loaded);
		return loaded;
	}

	/// <summary>
	/// Console.Out is put back in finally, so an action that throws doesn't swallow later output.
	/// </summary>
	public static string Logged(Action action) {
		var console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try {
			action();
		} finally {
			Console.SetOut(console);
		}
		return log.ToString();
	}

	[Fact]
	public void SavedUserSlimeLoadsBackIntoAnotherSlime() {
		var a = Program.BuildSlime("A");
		a.ambientLightColor = new Color(0.1f, 0.2f, 0.3f);
		a.velocityDecay = 0.9f;
		a.isFixedDuringSwipe = false;
		a.movementSoundDecayDuration = 0f;
		a.audioSlimeStop.pitch = 0.5f;
		a.PointLight.intensity = 1.5f;
		a.PointLight.color = new Color(1f, 0.5f, 0f);
		a.childCount = 4;
		a.childScale = 0f;
		a.allowChild3dRotation = true;
		a.childMaterials[0].color = new Color(0f, 0f, 1f);
		var mats = a.GetComponent<MeshRenderer>().materials;
		// Because the texture is named USER_TEXTURE, its own bytes are saved; the stub's
		// EncodeToPNG returns them as loaded, 1, 2, 3.
		var user = new Texture2D(2, 2, TextureFormat.ARGB32, false) { name = SlimeStorage.USER_TEXTURE };
		user.LoadImage(new byte[] { 1, 2, 3 });
		mats[0].mainTexture = user;
		mats[0].color = new Color(0.2f, 0.8f, 0.4f, 0.5f);
		mats[0].SetTexture("_BumpMap", Resources.Load<Texture>("Textures/Bumps"));
		mats[0].mainTextureOffset = new Vector2(0.1f, 0.2f);
		mats[1].mainTexture = Resources.Load<Texture>("Textures/Swirl");
		mats[1].EnableKeyword("_EMISSION");

		// Any label goes into the file name: "???" is "Pz8/" in base64.
		foreach (var label in new[] { "???", "שלום", "مرحبا" }) {
			var saved = SlimeStorage.CreateUserFname(label);
			SlimeStorage.Save(SlimeStorage.GetPersistentFname(saved), a);
			// "???" encodes to "Pz8/", whose '/' would break the file name; Base64Encode writes
			// '-' instead, and GetSlimeLabel turns it back.
			Assert.StartsWith(SlimeStorage.USER_SLIME_PREFIX, saved);
			Assert.Equal(label, Slimer.GetSlimeLabel(saved));
		}
		var fname = SlimeStorage.CreateUserFname("Mine");
		var b = SaveAndLoad(a, fname);
		var bytes = File.ReadAllBytes(SlimeStorage.GetPersistentFname(fname));
		// Eight bytes of file code come first, then the version bytes 1, 6, 0.
		Assert.Equal(new byte[] { 9, 8, 0, 1, 6, 7, 0, 2, 1, 6, 0 }, bytes[..11]);
		Assert.Contains("Missing file name", Logged(() => SlimeStorage.Save(string.Empty, a)));
		// Three labels plus Mine make 4 files, and the empty name wrote none.
		Assert.Equal(4, Directory.GetFiles(SlimeStorage.GetPersistentFilePath()).Length);

		Assert.Equal(a.ambientLightColor, b.ambientLightColor);
		Assert.Equal(0.9f, b.velocityDecay);
		Assert.False(b.isFixedDuringSwipe);
		// Saved as 0 but loaded as 0.8, the field's initial value; childScale 0 likewise comes
		// back as 1.
		Assert.Equal(0.8f, b.movementSoundDecayDuration);
		// Same holds only if the loaded clip is the very object Resources.Load cached for that
		// file.
		Assert.Same(a.audioSlimeStop.clip, b.audioSlimeStop.clip);
		Assert.Equal(0.5f, b.audioSlimeStop.pitch);
		Assert.Equal(1.5f, b.PointLight.intensity);
		Assert.Equal(a.PointLight.color, b.PointLight.color);
		var loaded = b.GetComponent<MeshRenderer>().materials;
		Assert.Equal(mats[0].color, loaded[0].color);
		Assert.Equal(SlimeStorage.USER_TEXTURE, loaded[0].mainTexture.name);
		Assert.Equal(new byte[] { 1, 2, 3 }, ((Texture2D)loaded[0].mainTexture).EncodeToPNG());
		Assert.Same(mats[0].GetTexture("_BumpMap"), loaded[0].GetTexture("_BumpMap"));
		Assert.Equal(mats[0].mainTextureOffset, loaded[0].mainTextureOffset);
		Assert.Same(mats[1].mainTexture, loaded[1].mainTexture);
		Assert.True(loaded[1].IsKeywordEnabled("_EMISSION"));
		Assert.Same(a.childObject, b.childObject);
		Assert.Equal(a.childMaterials[0].color, b.childMaterials[0].color);
		Assert.Equal(4, b.childCount);
		Assert.Equal(1f, b.childScale);
		Assert.True(b.allowChild3dRotation);
	}

	[Fact]
	public void UserFileIsLoadedOverTheAssetFile() {
		var a = Program.BuildSlime("A");
		a.physicsSpeed = 1f;
		// Awake creates only the persistent Slimes folder, so the asset folder is made here.
		Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, SlimeStorage.SLIME_PATH));
		SlimeStorage.Save(SlimeStorage.GetAssetFname("Classic"), a);
		var b = Program.BuildSlime("B");
		SlimeStorage.Load("Classic", b);
		Assert.Equal(1f, b.physicsSpeed);
		a.physicsSpeed = 2f;
		// With a user file of the same name, the user file wins: 2, not the asset's 1.
		Assert.Equal(2f, SaveAndLoad(a, "Classic").physicsSpeed);
	}

	[Fact]
	public void LowQualityTakesLowResourcesAndLeavesMissingOnesEmpty() {
		var a = Program.BuildSlime("A");
		var jelly = a.GetComponent<MeshRenderer>().materials[0];
		jelly.mainTexture = Resources.Load<Texture>("Textures/Swirl");
		jelly.SetTexture("_BumpMap", Resources.Load<Texture>("Textures/Bumps"));
		a.audioSlimeStart.clip = new AudioClip { name = "Gone" };
		// The field is static and shared by all tests, so it is put back in finally.
		Slimer.renderQuality = RenderQuality.Low;
		try {
			var b = SaveAndLoad(a);
			var mats = b.GetComponent<MeshRenderer>().materials;
			Assert.Same(Resources.Load<Texture>("Textures-Low/Swirl"), mats[0].mainTexture);
			Assert.Same(Resources.Load<Texture>("Textures/Bumps"), mats[0].GetTexture("_BumpMap"));
			// Glitter has no Low material.
			Assert.Null(mats[1]);
			// A clip with no file under Resources comes back null.
			Assert.Null(b.audioSlimeStart.clip);
		} finally {
			Slimer.renderQuality = RenderQuality.High;
		}
	}

	[Fact]
	public void SavedLightIsConvertedToTheTypeOfEachLight() {
		var a = Program.BuildSlime("A");
		a.PointLight.transform.localPosition = new Vector3(0f, 0f, -8f);
		// A point light 8 away becomes a directional one at 4 / 8 of its intensity, from 0.5 to 1.7.
		foreach (var (point, directional) in new[] { (2f, 1f), (10f, 1.7f), (0.4f, 0.5f) }) {
			// With the light 8 away, 2 * 4 / 8 = 1; 10 gives 5, held to 1.7; 0.4 gives 0.2, raised
			// to 0.5.
			a.PointLight.intensity = point;
			var b = SaveAndLoad(a);
			Assert.Equal(point, b.PointLight.intensity);
			// The child light takes the saved light's intensity unchanged.
			Assert.Equal(point, b.childLight.intensity);
			Assert.Equal(directional, b.DirectionalLight.intensity, 5);
		}
		// Looking from straight ahead at the slime gives no turn, so the light takes a fixed one.
		var angles = SaveAndLoad(a).DirectionalLight.transform.localEulerAngles;
		Assert.Equal(10f, angles.x, 3);
		// 352 is -8 degrees, since eulerAngles gives each angle from 0 to 360.
		Assert.Equal(352f, angles.y, 3);
		// A directional light 8 away becomes a point one at 8 / 4 of its intensity, at least 0.5.
		a.slimelight = a.DirectionalLight;
		foreach (var (directional, point) in new[] { (1f, 2f), (0.1f, 0.5f) }) {
			// 1 * 8 / 4 = 2, and 0.1 gives 0.2, raised to 0.5.
			a.DirectionalLight.intensity = directional;
			var b = SaveAndLoad(a);
			Assert.Equal(directional, b.DirectionalLight.intensity);
			Assert.Equal(point, b.PointLight.intensity, 5);
		}
	}

	[Fact]
	public void OldSavesGetALightFromTheirOldLightFields() {
		var a = Program.BuildSlime("A");
		var path = SlimeStorage.GetPersistentFname("Old");
		SlimeStorage.Save(path, a);
		// The first eight bytes are the file code, reused here to write old files by hand.
		var code = File.ReadAllBytes(path)[..8];
		// 1.5 keeps its directional light; 1.4 and older were point lights, and older is illegal.
		foreach (var (minor, point, directional) in new[] { (5, 1.4f, 0.7f), (4, 0.7f, 0.5f), (3, 0.7f, 0.5f) }) {
			var data = new SlimeData(a);
			data.version = new byte[] { 1, (byte)minor, 0 };
			data.lightData = null;
			data.lightType = LightType.Directional;
			data.lightIntensity = 0.7f;
			data.lightLocalPos = new Vector3(0f, 0f, -8f);
			data.lightLocalRotation = Quaternion.identity;
			// Writes the code, three version bytes and then the formatted data, the layout that
			// Load reads.
			using (var file = File.Create(path)) {
				file.Write(code);
				file.Write(data.version);
				new BinaryFormatter().Serialize(file, data);
			}
			var b = Program.BuildSlime("B");
			var log = Logged(() => SlimeStorage.Load("Old", b));
			// For 1.5, directional 0.7 is kept and point is 0.7 * 8 / 4 = 1.4. For 1.4 and 1.3,
			// point 0.7 is kept and directional is 0.7 * 4 / 8 = 0.35, raised to 0.5.
			Assert.Equal(point, b.PointLight.intensity, 5);
			Assert.Equal(directional, b.DirectionalLight.intensity, 5);
			// 1.3 still loads, and only the log names it illegal.
			Assert.Equal(minor < 4, log.Contains("Illegal version: 1." + minor + ".0"));
		}
	}

	[Fact]
	public void FilesThatAreNotCurrentSlimesAreRefused() {
		var path = SlimeStorage.GetPersistentFname("Bad");
		SlimeStorage.Save(path, Program.BuildSlime("A"));
		var bytes = File.ReadAllBytes(path);
		var b = Program.BuildSlime("B");
		// A newer minor version and an older major version both throw, naming the version.
		foreach (var (version, text) in new[] { (new byte[] { 1, 7, 0 }, "1.7.0"), (new byte[] { 0, 9, 0 }, "0.9.0") }) {
			version.CopyTo(bytes, 8);
			File.WriteAllBytes(path, bytes);
			Assert.Contains(text, Assert.Throws<SerializationException>(() => SlimeStorage.Load("Bad", b)).Message);
		}
		File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 1, 6, 0 });
		// A wrong header is told as such, not as an unsupported version 0.0.0.
		Assert.Equal("Illegal CutoutStorage file header", Assert.Throws<IOException>(() => SlimeStorage.Load("Bad", b)).Message);
		// A name with no file at all also ends in an IOException.
		Assert.ThrowsAny<IOException>(() => SlimeStorage.Load("Missing", b));
	}
}
